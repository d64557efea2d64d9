/*
 * Copies the user list of an access-control device into the local database through NetSDK, and can
 * also save each user's face photo and fingerprint templates under tmp/. The calls must run in
 * order. ConnectDevice stores the login handle in m_LoginID. GetAllUser pages through the device's
 * users into userInfoList. AddUsersToDb walks that list, fetching face and fingerprint data with
 * the same login handle before it inserts or updates each record. Every native call gets unmanaged
 * buffers that are released after the call, and every file path built from a device user ID is
 * checked against the tmp folder before anything is written.
 */
using NetSDKCS;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ServidorAccesoMelnonex
{
    /// <summary>
    /// Each instance serves one Task, and its fields carry the login handle and the fetched users
    /// from one public call to the next.
    /// </summary>
    class ReadAllUsers
    {
        Task task;
        /// <summary>
        /// Stays zero until ConnectDevice succeeds; GetAllUser, SaveFace and SaveFp all pass it to
        /// the SDK.
        /// </summary>
        IntPtr m_LoginID = IntPtr.Zero;        // login handle
        IntPtr m_FindDoorRecordID = IntPtr.Zero; // door record finding handle
        IntPtr m_FindUserID = IntPtr.Zero;      // user finding handle
        /// <summary>
        /// Also sets the size of the unmanaged result buffer in GetAllUser, so one page holds at
        /// most this many users.
        /// </summary>
        private int QueryNum = 10;             // Get the number of people once
        /// <summary>
        /// GetAllUser fills this list and AddUsersToDb reads it. Nothing here clears it, so a
        /// second GetAllUser call appends the same users again.
        /// </summary>
        List<NET_ACCESS_USER_INFO> userInfoList = new List<NET_ACCESS_USER_INFO>();
        public ReadAllUsers(Task t)
        {
            task = t;
        }
        /// <summary>
        /// Returns true only when the SDK hands back a non-zero login handle. On failure it logs
        /// the SDK error and records it against the task through Data.UpdateTask, and m_LoginID
        /// stays zero.
        /// </summary>
        public bool ConnectDevice()
        {
            ushort port = (ushort)task.Port;
            Log.AddLog(task.IP + " " + task.UserName);
            // The SDK fills this with device details during login; nothing here reads it
            // afterwards.
            NET_DEVICEINFO_Ex stDevInfo = new NET_DEVICEINFO_Ex();
            m_LoginID = NETClient.LoginWithHighLevelSecurity(task.IP, port, task.UserName, task.Password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref stDevInfo);
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("ReadAllUsers/ConnectDevice:" + NETClient.GetLastError());
                Data.UpdateTask(task.TaskId, 2, -1 , NETClient.GetLastError());
                return false;
            }
            else
            {
                Log.AddLog("Conexión con " + task.IP + " Exitosa!");
                return true;
            }
        }
        /// <summary>
        /// Opens a user search on the device, pulls pages of up to QueryNum users into one reused
        /// unmanaged buffer, copies each returned entry into userInfoList, then closes the search
        /// and frees the buffer.
        /// </summary>
        public void GetAllUser()
        {
            NET_IN_USERINFO_START_FIND stuFindInfo = new NET_IN_USERINFO_START_FIND();
            stuFindInfo.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_USERINFO_START_FIND));

            NET_OUT_USERINFO_START_FIND stuFindOut = new NET_OUT_USERINFO_START_FIND();
            stuFindOut.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_USERINFO_START_FIND));
            stuFindOut.nTotalCount = 0;
            stuFindOut.nCapNum = 50;

            m_FindUserID = NETClient.StartFindUserInfo(m_LoginID, ref stuFindInfo, ref stuFindOut, 5000);
            // A zero handle means the search could not start. No unmanaged memory has been
            // allocated yet, so returning here leaks nothing.
            if (IntPtr.Zero == m_FindUserID)
            {
                Log.AddLog("ReadAllUsers/GetAllUser:" + NETClient.GetLastError());
                return;
            }

            NET_IN_USERINFO_DO_FIND stuDoFindIn = new NET_IN_USERINFO_DO_FIND();
            stuDoFindIn.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_USERINFO_DO_FIND));
            // nCount and nMaxNum both equal QueryNum, so a page never holds more entries than the
            // buffer can take.
            stuDoFindIn.nCount = QueryNum;

            NET_OUT_USERINFO_DO_FIND stuDoFindOut = new NET_OUT_USERINFO_DO_FIND();
            stuDoFindOut.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_USERINFO_DO_FIND));
            stuDoFindOut.nMaxNum = QueryNum;
            NET_ACCESS_USER_INFO[] stuInfo = new NET_ACCESS_USER_INFO[stuDoFindOut.nMaxNum];

            // One contiguous block of QueryNum structs that every DoFindUserInfo call overwrites.
            IntPtr stuInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)) * stuDoFindOut.nMaxNum); // allocate memory

            // Each slot gets a default NET_ACCESS_USER_INFO, so the block starts in a defined
            // state before the first page arrives.
            for (int i = 0; i < stuDoFindOut.nMaxNum; i++)
            {
                IntPtr ptr = stuInfoPtr + i * Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO));
                //任何类均从 Object 派生。用typeof获取内部结构类型Type，用GetType获取类的具体类型，判断该类型是否继承于Object
                if (stuInfo[i].GetType() == typeof(NET_ACCESS_USER_INFO))       
                {
                    Marshal.StructureToPtr(stuInfo[i], ptr, true);
                }
                else
                {
                    for (int j = 0; j < Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)); j++)
                    {
                        Marshal.WriteByte(ptr, j, 0);
                    }
                }
            }
            stuDoFindOut.pstuInfo = stuInfoPtr;

            // index is the offset of the next page. With 23 users and QueryNum 10, the pages start
            // at 0, 10 and 20 and return 10, 10 and 3 users; the request at 23 returns none and
            // ends the loop.
            int index = 0;
            while (true)
            {
                stuDoFindIn.nStartNo = index;
                // The loop ends when DoFindUserInfo returns false or, at the end of the list,
                // returns no user.
                if (!NETClient.DoFindUserInfo(m_FindUserID, ref stuDoFindIn, ref stuDoFindOut, 100000) || stuDoFindOut.nRetNum <= 0)
                {
                    break;
                }

                if (stuDoFindOut.nRetNum > 0)
                {
                    index += stuDoFindOut.nRetNum;

                    for (int i = 0; i < stuDoFindOut.nRetNum; i++)
                    {
                        // Entry i sits at i × sizeof(NET_ACCESS_USER_INFO) in the shared buffer.
                        // It is copied to a managed struct before the next page overwrites that
                        // buffer.
                        NET_ACCESS_USER_INFO user = (NET_ACCESS_USER_INFO)Marshal.PtrToStructure(
                            IntPtr.Add(stuDoFindOut.pstuInfo, Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)) * i), 
                            typeof(NET_ACCESS_USER_INFO));
                        userInfoList.Add(user);
                    }
                }
            }
            // The buffer is freed only after the search handle is closed.
            NETClient.StopFindUserInfo(m_FindUserID);
            Marshal.FreeHGlobal(stuInfoPtr);
        }
        /// <summary>
        /// Returns how many list entries were processed. For each user it saves files first, then
        /// inserts or updates the user row and creates the Empleado row if missing.
        /// </summary>
        public int AddUsersToDb()
        {
            // Counts every entry, including those skipped below for an ID that is not a positive
            // number.
            int cantidad = 0;
            foreach (NET_ACCESS_USER_INFO userInfo in userInfoList)
            {
                cantidad++;
                // Files are saved under the raw device ID before it is parsed, and the database
                // names below follow that same ID, so "007" names 007.jpg.
                if (task.isFace)
                {
                    SaveFace(userInfo.szUserID);
                }
                if (task.isFP)
                {
                    SaveFp(userInfo.szUserID);
                }
                // IDs such as "ABC", "0" or "-5" leave userId at 0 or below and skip the database,
                // although their face and fingerprint files were already requested.
                int userId = 0;
                if (!(int.TryParse(userInfo.szUserID, out userId)))
                    userId = 0;
                if (userId > 0)
                {
                    // Device times pass through ToDateTime and then ToLocalTime. The file names
                    // come from the raw ID string alone, whatever SaveFace or SaveFp actually
                    // wrote.
                    User user = new User
                    {
                        UserID = userId,
                        UserType = (int)userInfo.emUserType,
                        Name = userInfo.szName,
                        UserStatus = (int)userInfo.nUserStatus,
                        UserTime = userInfo.nUserTime,
                        Psw = userInfo.szPsw,
                        DoorNum = userInfo.nDoorNum,
                        TimeSectionNum = userInfo.nTimeSectionNum,
                        SpecialDaysScheduleNum = userInfo.nSpecialDaysScheduleNum,
                        ValidBeginTime = userInfo.stuValidBeginTime.ToDateTime().ToLocalTime(),
                        ValidEndTime = userInfo.stuValidEndTime.ToDateTime().ToLocalTime(),
                        Authority = (int)userInfo.emAuthority,
                        Department = userInfo.szDepartment,
                        UserTimeSectionsNum = userInfo.nUserTimeSectionsNum,
                        StartTimeInPeriodOfValidity = userInfo.stuStartTimeInPeriodOfValidity.ToDateTime().ToLocalTime(),
                        AuthOverdueTime = (int)userInfo.nAuthOverdueTime,
                        HolidayGroupIndex = userInfo.nHolidayGroupIndex,
                        UpdateTime = userInfo.stuUpdateTime.ToDateTime().ToLocalTime(),
                        FP0 = userInfo.szUserID + "_0.dat",
                        FP1 = userInfo.szUserID + "_1.dat",
                        FP2 = userInfo.szUserID + "_2.dat",
                        FileFace = userInfo.szUserID + ".jpg"
                    };
                    // Insert or update, keyed on the numeric ID.
                    if (Data.ExistsUser(user.UserID))
                    {
                        Data.UpdateUser(user);
                    }
                    else
                    {
                        Data.InsertUser(user);
                    }
                    // Empleado rows are only created here, never updated, so later changes to a
                    // user reach only the user row through this code.
                    if (!Data.ExistsEmpleado(user.UserID))
                    {
                        Data.InsertEmpleado(user);
                    }
                }
            }
            return cantidad;
        }
        /// <summary>
        /// Asks the device for one user's face data, passing five zeroed photo buffers. If the call
        /// succeeds and a photo is returned, the first photo is decoded and saved as
        /// tmp/&lt;ID&gt;.jpg. All unmanaged memory is freed in the finally block.
        /// </summary>
        void SaveFace(string szUserID)
        {
            NET_IN_ACCESS_FACE_SERVICE_GET pstIn = new NET_IN_ACCESS_FACE_SERVICE_GET();
            pstIn.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_GET));
            pstIn.nUserNum = 1;
            // Only the first entry is filled and nUserNum is 1, so exactly one user is requested.
            pstIn.szUserID = new NET_IN_ACCESS_FACE_SERVICE_UserID[100]; // If you want to traverse multiple users, you can start with a subscript
            pstIn.szUserID[0] = new NET_IN_ACCESS_FACE_SERVICE_UserID
            {
                userID = szUserID
            };

            NET_OUT_ACCESS_FACE_SERVICE_GET pstOut = new NET_OUT_ACCESS_FACE_SERVICE_GET();
            pstOut.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_GET));
            // One result slot, matching the single NET_ACCESS_FACE_INFO allocated at pFaceInfo.
            pstOut.nMaxRetNum = 1;

            pstOut.pFaceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO)));
            pstOut.pFailCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_EM_FAILCODE)));
            NET_ACCESS_FACE_INFO faceInfo = new NET_ACCESS_FACE_INFO();
            faceInfo.nInFacePhotoLen = new int[5];
            faceInfo.pFacePhoto = new IntPtr[5];
            // Five buffers of 102400 bytes each, zeroed one byte at a time. Their capacities go
            // into nInFacePhotoLen so the device knows how much it may write into each.
            for (int i = 0; i < 5; i++)
            {
                faceInfo.nInFacePhotoLen[i] = 102400;
                IntPtr ptr = Marshal.AllocHGlobal(102400);
                for (int j = 0; j < 102400; j++)
                {
                    Marshal.WriteByte(ptr, j, 0);
                }
                faceInfo.pFacePhoto[i] = ptr;
            }
            Marshal.StructureToPtr(faceInfo, pstOut.pFaceInfo, true);
            // Kept aside because faceInfo is overwritten by the read-back below, and the finally
            // block needs the original pointers.
            IntPtr[] photoBuffers = faceInfo.pFacePhoto;
            NET_EM_FAILCODE failCode = new NET_EM_FAILCODE();
            Marshal.StructureToPtr(failCode, pstOut.pFailCode, true);

            // OperateAccessFaceService takes raw pointers, so both request structs are copied into
            // unmanaged memory first.
            IntPtr pstInptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_GET)));
            Marshal.StructureToPtr(pstIn, pstInptr, true);
            IntPtr pstOutptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_GET)));
            Marshal.StructureToPtr(pstOut, pstOutptr, true);
            bool bRet = NETClient.OperateAccessFaceService(m_LoginID, EM_NET_ACCESS_CTL_FACE_SERVICE.GET, pstInptr, pstOutptr, 5000);
            try
            {
                // The output struct is read back from pstOutptr whether or not the call succeeded.
                NET_OUT_ACCESS_FACE_SERVICE_GET stuOut = (NET_OUT_ACCESS_FACE_SERVICE_GET)Marshal.PtrToStructure(pstOutptr, typeof(NET_OUT_ACCESS_FACE_SERVICE_GET));

                string imageFilePath = "tmp/" + szUserID + ".jpg";
                // On failure there are three outcomes. A NOERROR fail code logs the SDK's last
                // error. Any other code except UNKNOWN logs its text from GetFailCodeMsg. UNKNOWN
                // falls through with no log and leaves through the finally block.
                if (!bRet)
                {
                    failCode = (NET_EM_FAILCODE)Marshal.PtrToStructure(stuOut.pFailCode, typeof(NET_EM_FAILCODE));
                    if (failCode.emCode == EM_FAILCODE.NOERROR)
                    {
                        Log.AddLog("No se pudo recuperar el Rostro de la terminal:" + NETClient.GetLastError());
                        return;
                    }
                    else if (failCode.emCode != EM_FAILCODE.UNKNOWN)
                    {
                        Log.AddLog("No se pudo recuperar el Rostro de la terminal:" + GetFailCodeMsg(failCode.emCode));
                        return;
                    }
                }
                else
                {
                    faceInfo = (NET_ACCESS_FACE_INFO)Marshal.PtrToStructure(stuOut.pFaceInfo, typeof(NET_ACCESS_FACE_INFO));
                    // Only the first photo buffer is saved, even when the device reports several
                    // photos.
                    if (faceInfo.nFacePhoto > 0)
                    {
                        // The ID comes from the device. A value containing path segments such as
                        // "../" would resolve outside tmp, and the check refuses it.
                        if (!IsInsideFolder(imageFilePath, "tmp"))
                        {
                            Log.AddLog("Ruta de archivo no válida para el usuario: " + szUserID);
                            return;
                        }
                        byte[] facePhotoBytes = new byte[faceInfo.nOutFacePhotoLen[0]]; // If here is the number of bytes stored in the photo obtained inside stuOut, 
                                                                                        //if you directly copy 102400 bytes, it will appear the part of garbage data

                        Marshal.Copy(faceInfo.pFacePhoto[0], facePhotoBytes, 0, faceInfo.nOutFacePhotoLen[0]);
                        // The bytes must decode as an image or Image.FromStream throws; the
                        // finally block still frees every buffer.
                        using (var ms = new MemoryStream(facePhotoBytes))
                        using (Image image = Image.FromStream(ms))
                        {
                            // Any earlier photo saved for this ID is replaced.
                            if (File.Exists(imageFilePath))
                            {
                                File.Delete(imageFilePath);
                            }
                            image.Save(imageFilePath);
                        }
                    }
                }
            }
            finally
            {
                // Every block handed to the device above is released on each way out.
                foreach (IntPtr buffer in photoBuffers)
                {
                    Marshal.FreeHGlobal(buffer);
                }
                Marshal.FreeHGlobal(pstOut.pFaceInfo);
                Marshal.FreeHGlobal(pstOut.pFailCode);
                Marshal.FreeHGlobal(pstInptr);
                Marshal.FreeHGlobal(pstOutptr);
            }

            return;
        }
        /// <summary>
        /// Asks the device for all fingerprint templates of one user into a single large buffer.
        /// Each template is written as Base64 text to tmp/&lt;ID&gt;_&lt;n&gt;.dat, and the
        /// request, response and data buffers are freed after the call.
        /// </summary>
        void SaveFp(string szUserID)
        {
            NET_IN_ACCESS_FINGERPRINT_SERVICE_GET stuIn = new NET_IN_ACCESS_FINGERPRINT_SERVICE_GET();
            stuIn.dwSize = Function.GetDwSize(ref stuIn);
            // The ID is trimmed for the request, but the file names below use the untrimmed ID.
            stuIn.szUserID = szUserID.Trim();

            NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET stuOut = new NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET();
            stuOut.dwSize = Function.GetDwSize(ref stuOut);
            // 20971520 is 20 × 1024 × 1024 bytes, shared by every template returned for this user.
            stuOut.nMaxFingerDataLength = 20971520;
            stuOut.pbyFingerData = Function.Allocate(stuOut.nMaxFingerDataLength); // allocate memory

            IntPtr stuInPtr = Function.StructToIntPtr(ref stuIn);
            IntPtr stuOutPtr = Function.StructToIntPtr(ref stuOut);

            if (NETClient.OperateAccessFingerprintService(m_LoginID, EM_ACCESS_CTL_FINGERPRINT_SERVICE.GET, stuInPtr, stuOutPtr, 3000))
            {
                // Reads back the counts and packet length that the device wrote into the unmanaged
                // copy.
                Function.IntPtrToStruct(stuOutPtr, ref stuOut); // pointer to structure
                for (int i = 0; i < stuOut.nRetFingerPrintCount; i++)
                {
                    //dataByteArray用来存储指纹数据二进制的信息；
                    byte[] dataByteArray = new byte[stuOut.nSinglePacketLength];
                    // Templates lie back to back, so template i starts at i × nSinglePacketLength.
                    // With 810-byte packets, the third template (i = 2) starts at offset 1620.
                    Marshal.Copy(stuOut.pbyFingerData + i * stuOut.nSinglePacketLength, dataByteArray, 0, dataByteArray.Length);
                    //dataString用来存放二进制转base64后的字符串，指纹数据可以导出去保存，下载到其他考勤机上使用；
                    string dataString = Convert.ToBase64String(dataByteArray, 0, stuOut.nSinglePacketLength);
                    //保存指纹数据到本地
                    string fpFilePath = "tmp/" + szUserID + "_" + i.ToString() + ".dat";
                    // A rejected path ends the loop, so later templates are not written, but the
                    // buffers below are still freed.
                    if (!IsInsideFolder(fpFilePath, "tmp"))
                    {
                        Log.AddLog("Ruta de archivo no válida para el usuario: " + szUserID);
                        break;
                    }
                    // FileMode.Create overwrites a file from an earlier run. The file holds the
                    // Base64 text encoded as ASCII, not the raw template bytes.
                    using (FileStream fs = new FileStream(fpFilePath, FileMode.Create))
                    {
                        byte[] fingerPrintByte = Encoding.ASCII.GetBytes(dataString);
                        //开始写入
                        fs.Write(fingerPrintByte, 0, fingerPrintByte.Length);
                    }
                }
            }
            else
            {
                Log.AddLog("Error al recuperar la Huella Digital. NetSDK error: " + Function.GetLastError());
            }

            Function.Free(stuOut.pbyFingerData);
            Function.Free(stuInPtr);
            Function.Free(stuOutPtr);
        }
        /// <summary>
        /// Returns true when path resolves inside folder. Both paths are resolved against the
        /// current directory and compared without regard to case.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            try
            {
                // The trailing separator keeps a sibling such as "tmp2" from matching. Under
                // C:\app the base is "C:\app\tmp\", so "tmp/7.jpg" passes and "tmp/../7.jpg",
                // which resolves to "C:\app\7.jpg", fails.
                string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from GetFullPath, such as one raised by a malformed path, counts
                // as outside the folder.
                return false;
            }
        }
        /// <summary>
        /// Turns a fail code into log text made of the enum name and a description. NOERROR gives
        /// an empty string, and any value not listed gives the UNKNOWN text.
        /// </summary>
        private string GetFailCodeMsg(EM_FAILCODE em)
        {
            string result = "";
            switch (em)
            {
                case EM_FAILCODE.UNKNOWN:
                    result = "UNKNOWN(未知错误)";
                    break;
                case EM_FAILCODE.INVALID_PARAM:
                    result = "INVALID_PARAM(参数错误)";
                    break;
                case EM_FAILCODE.INVALID_PASSWORD:
                    result = "INVALID_PASSWORD(无效密码)";
                    break;
                case EM_FAILCODE.INVALID_FP:
                    result = "INVALID_FP(无效指纹数据)";
                    break;
                case EM_FAILCODE.INVALID_FACE:
                    result = "INVALID_FACE(无效人脸数据)";
                    break;
                case EM_FAILCODE.INVALID_CARD:
                    result = "INVALID_CARD(无效卡数据)";
                    break;
                case EM_FAILCODE.INVALID_USER:
                    result = "INVALID_USER(无效人数据)";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBSERVICE:
                    result = "FAILED_GET_SUBSERVICE(能力集子服务获取失败)";
                    break;
                case EM_FAILCODE.FAILED_GET_METHOD:
                    result = "FAILED_GET_METHOD(获取组件的方法集失败)";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBCAPS:
                    result = "FAILED_GET_SUBCAPS(获取资源实体能力集失败)";
                    break;
                case EM_FAILCODE.ERROR_INSERT_LIMIT:
                    result = "ERROR_INSERT_LIMIT(已达插入上限)";
                    break;
                case EM_FAILCODE.ERROR_MAX_INSERT_RATE:
                    result = "ERROR_MAX_INSERT_RATE(已达最大插入速度)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FP:
                    result = "FAILED_ERASE_FP(清除指纹数据失败)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FACE:
                    result = "FAILED_ERASE_FACE(清除人脸数据失败)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_CARD:
                    result = "FAILED_ERASE_CARD(清除卡数据失败)";
                    break;
                case EM_FAILCODE.NO_RECORD:
                    result = "NO_RECORD(没有记录)";
                    break;
                case EM_FAILCODE.NOMORE_RECORD:
                    result = "NOMORE_RECORD(查找到最后，没有更多记录)";
                    break;
                case EM_FAILCODE.RECORD_ALREADY_EXISTS:
                    result = "RECORD_ALREADY_EXISTS(下发卡或指纹时，数据重复)";
                    break;
                case EM_FAILCODE.MAX_FP_PERUSER:
                    result = "MAX_FP_PERUSER(超过个人最大指纹记录数)";
                    break;
                case EM_FAILCODE.MAX_CARD_PERUSER:
                    result = "MAX_CARD_PERUSER(超过个人最大卡片记录数)";
                    break;
                case EM_FAILCODE.EXCEED_MAX_PHOTOSIZE:
                    result = "EXCEED_MAX_PHOTOSIZE(超出最大照片大小)";
                    break;
                case EM_FAILCODE.INVALID_USERID:
                    result = "INVALID_USERID(用户ID无效(未找到客户))";
                    break;
                case EM_FAILCODE.EXTRACTFEATURE_FAIL:
                    result = "EXTRACTFEATURE_FAIL(提取人脸特征失败)";
                    break;
                case EM_FAILCODE.PHOTO_EXIST:
                    result = "PHOTO_EXIST(人脸照片已存在)";
                    break;
                case EM_FAILCODE.PHOTO_OVERFLOW:
                    result = "PHOTO_OVERFLOW(超出最大人脸照片数)";
                    break;
                case EM_FAILCODE.INVALID_PHOTO_FORMAT:
                    result = "INVALID_PHOTO_FORMAT(照片格式无效)";
                    break;
                case EM_FAILCODE.EXCEED_ADMINISTRATOR_LIMIT:
                    result = "EXCEED_ADMINISTRATOR_LIMIT(超出管理员人数限制)";
                    break;
                case EM_FAILCODE.NOERROR:
                    break;
                default:
                    result = "UNKNOWN(未知错误)";
                    break;
            }
            return result;
        }
    }
}
