/*
 * Pushes the users of one task to an access-control device through NetSDK and logs the outcome of
 * each step. A caller builds it with a Task, calls ConnectDevice to get the login handle kept in
 * m_LoginID, then calls AddUsersToDevice; every SDK call reuses that handle, so uploading before a
 * successful connect passes IntPtr.Zero. AddUsersToDevice reads the task's users from Data and
 * inserts each one. When the task's isFace or isFP flags are set, it also replaces that user's
 * face photo and fingerprints from files under tmp/ named by user ID. Device failures are written
 * with Log.AddLog, and only a failed login is also recorded on the task through Data.UpdateTask.
 */
using NetSDKCS;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ServidorAccesoMelnonex
{
    class WriteUsers
    {
        /// <summary>
        /// Task is a struct, so this holds a copy taken in the constructor; later changes to the
        /// caller's Task are not seen here.
        /// </summary>
        Task task;

        public WriteUsers(Task t)
        {
            this.task = t;
        }

        /// <summary>
        /// Login handle shared by every device call in this class; it stays IntPtr.Zero until
        /// ConnectDevice succeeds, and a failed login stores IntPtr.Zero again.
        /// </summary>
        private IntPtr m_LoginID = IntPtr.Zero;                   // Login Handle


        /// <summary>
        /// Logs in over TCP with the task's address and credentials and stores the handle; it must
        /// run before AddUsersToDevice. On failure the task row gets 2 and -1 with the SDK's last
        /// error text, and false is returned.
        /// </summary>
        public bool ConnectDevice()
        {
            // The int port is narrowed to 16 bits; in an unchecked context a value above 65535
            // wraps, e.g. 70000 becomes 4464.
            UInt16 nTcpPort = (ushort) this.task.Port;
            Log.AddLog(this.task.IP + " " + this.task.UserName);
            NET_DEVICEINFO_Ex stuDeviceInfoEx = new NET_DEVICEINFO_Ex();   // Device info
            m_LoginID = NETClient.LoginWithHighLevelSecurity(this.task.IP, nTcpPort, this.task.UserName, this.task.Password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref stuDeviceInfoEx);
            
            // A zero handle is the SDK's sign that the login did not succeed.
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("WriteUsers/ConnectDevice:" + NETClient.GetLastError());
                Data.UpdateTask(this.task.TaskId, 2, -1, NETClient.GetLastError());
                
                return false;
            }

            Log.AddLog("Conexión con " + this.task.IP + " Exitosa!");
            
            return true;
        }

        /// <summary>
        /// Returns how many users were handled, not how many the device accepted: count grows after
        /// each user whether or not the insert, face or fingerprint steps failed. If building a
        /// user's record throws, the loop stops there and returns the users done so far, so all
        /// later users are skipped.
        /// </summary>
        public int AddUsersToDevice()
        {
            var users = Data.GetAllUsers(task.TaskId);

            var count = 0;
            foreach (var user in users)
            {
                var userUpload = new NET_ACCESS_USER_INFO();
                try
                {
                    // Trim on a null Name or Psw throws here, which ends the whole upload at this
                    // user.
                    userUpload.szUserID = user.UserID.ToString();
                    userUpload.szName = user.Name.Trim();
                    userUpload.szPsw = user.Psw.Trim();
                    userUpload.emAuthority = (EM_ATTENDANCE_AUTHORITY)user.Authority;
                    // Only one time section and one special-days schedule are sent: both counts
                    // are 1, and just slot 0 of the 32- and 128-entry arrays carries the user's
                    // value.
                    userUpload.nTimeSectionNum = 1;
                    userUpload.nTimeSectionNo = new int[32];
                    userUpload.nTimeSectionNo[0] = user.TimeSectionNum;
                    userUpload.nSpecialDaysScheduleNum = 1;
                    userUpload.nSpecialDaysSchedule = new int[128];
                    userUpload.nSpecialDaysSchedule[0] = user.SpecialDaysScheduleNum;
                    userUpload.emUserType = (EM_USER_TYPE)user.UserType;
                    userUpload.nUserTime = user.UserTime;
                    userUpload.bFirstEnter = false;
                    userUpload.nFirstEnterDoorsNum = 0;
                    userUpload.stuValidBeginTime = NET_TIME.FromDateTime(user.ValidBeginTime);
                    userUpload.stuValidEndTime = NET_TIME.FromDateTime(user.ValidEndTime);
                }
                catch (Exception err)
                {
                    Log.AddLog(err.Message);
                    return count;
                }

                // One user per call, so a device rejection touches only this user; the out array
                // the call returns replaces the one built below.
                NET_ACCESS_USER_INFO[] stuUserInfo = new NET_ACCESS_USER_INFO[] { userUpload };

                NET_EM_FAILCODE[] emFailCode = new NET_EM_FAILCODE[1];

                // Waits up to 5000 ms; on failure each returned fail code is logged as text, and
                // the face and fingerprint steps still run for this user.
                if (false == NETClient.InsertOperateAccessUserService(m_LoginID, stuUserInfo, out emFailCode, 5000))
                {
                    for (int i = 0; i < emFailCode.Length; i++)
                    {
                        Log.AddLog(GetFailCodeMsg(emFailCode[i].emCode));
                    }

                }
                else
                {
                    Log.AddLog("Se actualizó el usuari:" + userUpload.szUserID);
                }

                // The old face is removed before the new one is added; if tmp/<id>.jpg is missing
                // or unreadable, AddFace returns early and the removal, once it has succeeded,
                // leaves the user with no face on the device.
                if (task.isFace)
                {
                    DeleteFace(userUpload.szUserID);
                    
                    AddFace(userUpload.szUserID);
                }

                // The user's fingerprints are removed, then fingers 0, 1 and 2 are sent from
                // tmp/<id>_0.dat through tmp/<id>_2.dat; each missing file is skipped.
                if (task.isFP)
                {
                    DeleteFP(userUpload.szUserID);

                    AddFP(userUpload.szUserID,0);
                    AddFP(userUpload.szUserID, 1);
                    AddFP(userUpload.szUserID, 2);
                }

                count++;
            }

            
            return count;

        }

        /// <summary>
        /// Sends one face photo for the user from tmp/&lt;id&gt;.jpg, a path relative to the
        /// working directory. The file is first decoded with Image.FromStream only as a check: a
        /// file that is not a readable image throws, is logged, and nothing is sent. The decoded
        /// image is disposed at once, and the raw file bytes are what the device receives.
        /// </summary>
        private void AddFace(string szUserID)
        {

            string picPath = "tmp/" + szUserID + ".jpg";
            if (!System.IO.File.Exists(picPath))
            {
                return;
            }

            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(picPath);
                using (var ms = new MemoryStream(bytes))
                {
                    Image.FromStream(ms).Dispose();
                }
            }
            catch(Exception err)
            {
                Log.AddLog("AddFace|" + err.Message);
                return;
            }

            if (bytes == null || bytes.Length == 0)
            {
                return;
            }

            // Import face picture
            NET_IN_ACCESS_FACE_SERVICE_INSERT stuInsert = new NET_IN_ACCESS_FACE_SERVICE_INSERT();
            // Each in and out struct carries its own marshaled size in dwSize before it is passed
            // to the SDK.
            stuInsert.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_INSERT));
            stuInsert.nFaceInfoNum = 1;
            // Unmanaged block for the single face record that the in struct points at.
            stuInsert.pFaceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO)));


            NET_ACCESS_FACE_INFO stuOpInsertFaceInfo = new NET_ACCESS_FACE_INFO();
            stuOpInsertFaceInfo.szUserID = szUserID;
            // One photo, in slot 0 of five; its in and out lengths are both the file size, e.g. a
            // 48000-byte JPEG sets both to 48000.
            stuOpInsertFaceInfo.nFacePhoto = 1;
            stuOpInsertFaceInfo.nInFacePhotoLen = new int[5];
            stuOpInsertFaceInfo.nOutFacePhotoLen = new int[5];
            stuOpInsertFaceInfo.nInFacePhotoLen[0] = bytes.Length;
            stuOpInsertFaceInfo.nOutFacePhotoLen[0] = bytes.Length;

            stuOpInsertFaceInfo.pFacePhoto = new IntPtr[5];
            // The photo bytes go to unmanaged memory so the record can point at them.
            stuOpInsertFaceInfo.pFacePhoto[0] = Marshal.AllocHGlobal(stuOpInsertFaceInfo.nInFacePhotoLen[0]);

            Marshal.Copy(bytes, 0, stuOpInsertFaceInfo.pFacePhoto[0], stuOpInsertFaceInfo.nInFacePhotoLen[0]);
            // Runs after pFacePhoto[0] is set, since the record is copied into pFaceInfo by value
            // and a later change to the managed record would not reach the device.
            Marshal.StructureToPtr(stuOpInsertFaceInfo, stuInsert.pFaceInfo, true);

            NET_OUT_ACCESS_FACE_SERVICE_INSERT stuInsertOut = new NET_OUT_ACCESS_FACE_SERVICE_INSERT();
            stuInsertOut.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT));
            stuInsertOut.nMaxRetNum = 1;
            // Room for one fail code, preset to its default value so that reading it back after
            // the call yields something defined even if the device writes nothing.
            stuInsertOut.pFailCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_EM_FAILCODE)));
            Marshal.StructureToPtr(new NET_EM_FAILCODE(), stuInsertOut.pFailCode, true);
            
            // OperateAccessFaceService takes both structs as raw pointers, so each is marshaled
            // into its own unmanaged block.
            IntPtr stuInsertPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_INSERT)));
            Marshal.StructureToPtr(stuInsert, stuInsertPtr, true);
            
            IntPtr stuInsertOutPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT)));
            Marshal.StructureToPtr(stuInsertOut, stuInsertOutPtr, true);

            bool result = NETClient.OperateAccessFaceService(m_LoginID, EM_NET_ACCESS_CTL_FACE_SERVICE.INSERT, stuInsertPtr, stuInsertOutPtr, 5000);
            // The out struct is read back to reach the pFailCode block the device may have
            // written.
            var  stuOut = (NET_OUT_ACCESS_FACE_SERVICE_INSERT)Marshal.PtrToStructure(stuInsertOutPtr, typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT));

            if (false == result)
            {
                NET_EM_FAILCODE failcode = (NET_EM_FAILCODE)Marshal.PtrToStructure(stuOut.pFailCode, typeof(NET_EM_FAILCODE));
                // When the fail code is still NOERROR, the call failed without a per-record
                // reason, so the SDK's last error is logged instead.
                if (failcode.emCode == EM_FAILCODE.NOERROR)
                {
                    Log.AddLog("AddFace|" + NETClient.GetLastError());
                }
                else
                {
                    Log.AddLog("AddFace|" + GetFailCodeMsg(failcode.emCode));
                }
            }

            // Every block handed to the device above is released, whatever the answer.
            Marshal.FreeHGlobal(stuOpInsertFaceInfo.pFacePhoto[0]);
            Marshal.FreeHGlobal(stuInsert.pFaceInfo);
            Marshal.FreeHGlobal(stuInsertOut.pFailCode);
            Marshal.FreeHGlobal(stuInsertPtr);
            Marshal.FreeHGlobal(stuInsertOutPtr);
        }


        /// <summary>
        /// Turns a device fail code into log text: Spanish wording for some codes, the code's name
        /// for others, an empty string for NOERROR and a fixed unknown text for any value not
        /// listed.
        /// </summary>
        private string GetFailCodeMsg(EM_FAILCODE em)
        {
            string szFailCodeMsg = "";
            switch (em)
            {

                case EM_FAILCODE.UNKNOWN:
                    {
                        szFailCodeMsg = "Error Desconosido";
                        break;
                    }
                case EM_FAILCODE.INVALID_PARAM:
                    {
                        szFailCodeMsg = "Parámetro Inválido";
                        break;
                    }
                case EM_FAILCODE.INVALID_PASSWORD:
                    {
                        szFailCodeMsg = "Password no válido";
                        break;
                    }
                case EM_FAILCODE.INVALID_FP:
                    {
                        szFailCodeMsg = "Huella Inválida";
                        break;
                    }
                case EM_FAILCODE.INVALID_FACE:
                    {
                        szFailCodeMsg = "Rostro Inválido";
                        break;
                    }
                case EM_FAILCODE.INVALID_CARD:
                    {
                        szFailCodeMsg = "Tarjeta Inválida";
                        break;
                    }
                case EM_FAILCODE.INVALID_USER:
                    {
                        szFailCodeMsg = "Usuario Inválido";
                        break;
                    }
                case EM_FAILCODE.FAILED_GET_SUBSERVICE:
                    {
                        szFailCodeMsg = "Falla al recuperar el servicio";
                        break;
                    }
                case EM_FAILCODE.FAILED_GET_METHOD:
                    {
                        szFailCodeMsg = "Fallo en el método Get";
                        break;
                    }
                case EM_FAILCODE.FAILED_GET_SUBCAPS:
                    {
                        szFailCodeMsg = "FAILED_GET_SUBCAPS";
                        break;
                    }
                case EM_FAILCODE.ERROR_INSERT_LIMIT:
                    {
                        szFailCodeMsg = "ERROR_INSERT_LIMIT";
                        break;
                    }
                case EM_FAILCODE.ERROR_MAX_INSERT_RATE:
                    {
                        szFailCodeMsg = "ERROR_MAX_INSERT_RATE";
                        break;
                    }
                case EM_FAILCODE.FAILED_ERASE_FP:
                    {
                        szFailCodeMsg = "FAILED_ERASE_FP";
                        break;
                    }
                case EM_FAILCODE.FAILED_ERASE_FACE:
                    {
                        szFailCodeMsg = "FAILED_ERASE_FACE";
                        break;
                    }
                case EM_FAILCODE.FAILED_ERASE_CARD:
                    {
                        szFailCodeMsg = "FAILED_ERASE_CARD";
                        break;
                    }
                case EM_FAILCODE.NO_RECORD:
                    {
                        szFailCodeMsg = "NO_RECORD";
                        break;
                    }
                case EM_FAILCODE.NOMORE_RECORD:
                    {
                        szFailCodeMsg = "NOMORE_RECORD";
                        break;
                    }
                case EM_FAILCODE.RECORD_ALREADY_EXISTS:
                    {
                        szFailCodeMsg = "El registro ya existe";
                        break;
                    }
                case EM_FAILCODE.MAX_FP_PERUSER:
                    {
                        szFailCodeMsg = "MAX_FP_PERUSER";
                        break;
                    }
                case EM_FAILCODE.MAX_CARD_PERUSER:
                    {
                        szFailCodeMsg = "MAX_CARD_PERUSER";
                        break;
                    }
                case EM_FAILCODE.EXCEED_MAX_PHOTOSIZE:
                    {
                        szFailCodeMsg = "Excede el tamaño de la foto";
                        break;
                    }
                case EM_FAILCODE.INVALID_USERID:
                    {
                        szFailCodeMsg = "INVALID_USERID";
                        break;
                    }
                case EM_FAILCODE.EXTRACTFEATURE_FAIL:
                    {
                        szFailCodeMsg = "EXTRACTFEATURE_FAIL";
                        break;
                    }
                case EM_FAILCODE.PHOTO_EXIST:
                    {
                        szFailCodeMsg = "La Foto ya existe";
                        break;
                    }
                case EM_FAILCODE.PHOTO_OVERFLOW:
                    {
                        szFailCodeMsg = "PHOTO_OVERFLOW";
                        break;
                    }
                case EM_FAILCODE.INVALID_PHOTO_FORMAT:
                    {
                        szFailCodeMsg = "INVALID_PHOTO_FORMAT";
                        break;
                    }
                case EM_FAILCODE.EXCEED_ADMINISTRATOR_LIMIT:
                    {
                        szFailCodeMsg = "EXCEED_ADMINISTRATOR_LIMIT";
                        break;
                    }
                case EM_FAILCODE.NOERROR:
                    {
                        szFailCodeMsg = "";
                        break;
                    }
                default:
                    {
                        szFailCodeMsg = "UNKNOWN(未知错误)";
                        break;
                    }
            }

            return szFailCodeMsg;
        }

        /// <summary>
        /// Removes the face of one user. The 100-entry ID array has only slot 0 filled, and
        /// nUserNum of 1 says how many entries count. A failure is only logged, so AddFace still
        /// runs after it.
        /// </summary>
        private void DeleteFace(string szUserID)
        {
            NET_IN_ACCESS_FACE_SERVICE_REMOVE stuRemove = new NET_IN_ACCESS_FACE_SERVICE_REMOVE();
            stuRemove.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_REMOVE));
            stuRemove.nUserNum = 1;
            stuRemove.szUserID = new NET_IN_ACCESS_FACE_SERVICE_UserID[100];

            stuRemove.szUserID[0] = new NET_IN_ACCESS_FACE_SERVICE_UserID { userID = szUserID };

            NET_OUT_ACCESS_FACE_SERVICE_REMOVE stuRemoveOut = new NET_OUT_ACCESS_FACE_SERVICE_REMOVE();
            stuRemoveOut.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_REMOVE));
            stuRemoveOut.nMaxRetNum = 1;
            // Same fail-code pattern as AddFace: one preset slot, read back through the out struct
            // when the call fails.
            stuRemoveOut.pFailCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_EM_FAILCODE)));
            Marshal.StructureToPtr(new NET_EM_FAILCODE(), stuRemoveOut.pFailCode, true);
            IntPtr stuRemovePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_REMOVE)));
            Marshal.StructureToPtr(stuRemove, stuRemovePtr, true);
            IntPtr stuRemoveOutPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_REMOVE)));
            Marshal.StructureToPtr(stuRemoveOut, stuRemoveOutPtr, true);

            bool result = NETClient.OperateAccessFaceService(m_LoginID, EM_NET_ACCESS_CTL_FACE_SERVICE.REMOVE, stuRemovePtr, stuRemoveOutPtr, 5000);
            NET_OUT_ACCESS_FACE_SERVICE_REMOVE stuOut = (NET_OUT_ACCESS_FACE_SERVICE_REMOVE)Marshal.PtrToStructure(stuRemoveOutPtr, typeof(NET_OUT_ACCESS_FACE_SERVICE_REMOVE));

            if (false == result)
            {
                NET_EM_FAILCODE failcode = (NET_EM_FAILCODE)Marshal.PtrToStructure(stuOut.pFailCode, typeof(NET_EM_FAILCODE));
                if (failcode.emCode == EM_FAILCODE.NOERROR)
                {
                    Log.AddLog("DeleteFace|" + NETClient.GetLastError());
                }
                else
                {
                    Log.AddLog("DeleteFace|" + GetFailCodeMsg(failcode.emCode));
                }
            }

            Marshal.FreeHGlobal(stuRemoveOut.pFailCode);
            Marshal.FreeHGlobal(stuRemovePtr);
            Marshal.FreeHGlobal(stuRemoveOutPtr);
        }

        /// <summary>
        /// Sends one finger's template for the user, read as Base64 ASCII text from
        /// tmp/&lt;id&gt;_&lt;index&gt;.dat; e.g. user 42 with index 1 reads tmp/42_1.dat. A
        /// missing file returns without contacting the device.
        /// </summary>
        private void AddFP(string szUserID, int index)
        {
            string fpPath = "tmp/" + szUserID +"_" + index.ToString() + ".dat";
            if (!System.IO.File.Exists(fpPath)) {
                return;
            }

            // Elements of a struct array are set in place, so writing the fields of
            // fingerprintinfo[0] changes the entry that is sent.
            NET_ACCESS_FINGERPRINT_INFO[] fingerprintinfo = new NET_ACCESS_FINGERPRINT_INFO[1];
            fingerprintinfo[0].szUserID = szUserID;
            // The whole template goes as one packet whose length is the decoded byte count.
            fingerprintinfo[0].nPacketNum = 1;

            String base64String;
            using (StreamReader sr = new StreamReader(fpPath, System.Text.Encoding.ASCII))
            {
                base64String = sr.ReadToEnd();
                // A file that is not valid Base64 is logged and that finger skipped, so the
                // other fingers and users still go.
                byte[] byteArray;
                try
                {
                    byteArray = System.Convert.FromBase64String(base64String);
                }
                catch (FormatException err)
                {
                    Log.AddLog("AddFP|" + err.Message);
                    return;
                }
                fingerprintinfo[0].nPacketLen = byteArray.Length;
                // The decoded bytes are copied into memory from Function.Allocate, which
                // Function.Free releases after the send whatever the result; the Base64 early
                // return happens before this allocation, so it leaves nothing to release.
                fingerprintinfo[0].szFingerPrintInfo = Function.Allocate(byteArray.Length);
                Marshal.Copy(byteArray, 0, fingerprintinfo[0].szFingerPrintInfo, byteArray.Length);
            }

            NET_EM_FAILCODE[] failcode = new NET_EM_FAILCODE[1];
            // Waits up to 3000 ms; on failure each fail code's enum name is appended after a
            // space, e.g. the prefix followed by " INVALID_FP".
            if (!NETClient.InsertOperateAccessFingerprintService(m_LoginID, fingerprintinfo, out failcode, 3000))
            {
                System.Text.StringBuilder failureMessage = new System.Text.StringBuilder("FP data sending failed. NetSDK error: ");
                for (int i = 0; i < failcode.Length; i++)
                {
                    failureMessage.Append(" ");
                    failureMessage.Append(failcode[i].emCode.ToString());
                }

                Log.AddLog(failureMessage.ToString());
            }
            else
            {
                Log.AddLog("FP data sent successfully");
            }

            Function.Free(fingerprintinfo[0].szFingerPrintInfo);
        }

        /// <summary>
        /// Asks the device to remove the user's fingerprints before AddFP sends new ones; each
        /// failure code is logged through GetFailCodeMsg, and success is not logged.
        /// </summary>
        private void DeleteFP(string szUserID)
        {
            string[] userIDList = new string[1] { szUserID };

            NET_EM_FAILCODE[] failcode;

            if (!NETClient.RemoveOperateAccessFingerprintService(m_LoginID, userIDList, out failcode, 3000))
            {

                for (int i = 0; i < failcode.Length; i++)
                {
                    Log.AddLog("Error al aplicar FP: " + GetFailCodeMsg(failcode[i].emCode));
                }

            }
        }

    }
}
