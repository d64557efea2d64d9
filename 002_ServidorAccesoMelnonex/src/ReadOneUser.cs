/*
 * Reads, from an access-control terminal through the NetSDK client, the users whose ID text equals
 * the task's starting ID, and stores them in the database along with their face photo and
 * fingerprints. The order of calls matters. ConnectDevice must succeed first, because it sets the
 * login handle that every later device call passes. GetAllUser then fills the shared userInfoList,
 * and AddUsersToDb walks that list. For each user, AddUsersToDb calls SaveFace and SaveFp when the
 * task's flags ask for them, which write files under tmp/, and then writes the user and employee
 * rows. Device failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using NetSDKCS;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace ServidorAccesoMelnonex
{
    class ReadOneUser
    {
        /// <summary>
        /// Supplies the connection details (IP, port, user name, password), the user ID to match
        /// (IdIni) and the isFace and isFP flags.
        /// </summary>
        private Task task;
        /// <summary>
        /// Stays zero until a successful login.
        /// </summary>
        private IntPtr m_LoginID = IntPtr.Zero;                                                  // 登入ID / login ID
        private IntPtr m_FindDoorRecordID = IntPtr.Zero;
        /// <summary>
        /// Search handle returned by StartFindUserInfo; it is used only between that call and
        /// StopFindUserInfo inside GetAllUser.
        /// </summary>
        private IntPtr m_FindUserID = IntPtr.Zero;
        /// <summary>
        /// Page size: how many user records each DoFindUserInfo call asks for, and also the number
        /// of slots in the unmanaged result buffer.
        /// </summary>
        private int QueryNum = 10;
        /// <summary>
        /// Filled by GetAllUser and read by AddUsersToDb; entries are only ever added, and nothing
        /// in this class clears the list.
        /// </summary>
        private List<NET_ACCESS_USER_INFO> userInfoList = new List<NET_ACCESS_USER_INFO>();

        public ReadOneUser(Task t)
        {
            this.task = t;
        }
        /// <summary>
        /// Logs in over TCP with high-level security and keeps the handle. On failure it logs the
        /// SDK's last error, passes 2, -1 and that error to Data.UpdateTask for this task, and
        /// returns false.
        /// </summary>
        public bool ConnectDevice()
        {
            // The cast to ushort wraps values above 65535; for example, 65536 becomes 0.
            ushort port = (ushort)task.Port;
            Log.AddLog(task.IP + " " + task.UserName);

            // Receives the device information filled in by the login; nothing here reads it
            // afterwards.
            NET_DEVICEINFO_Ex stDevInfo = new NET_DEVICEINFO_Ex();

            // 登入，取得登入ID
            // Login, and get login ID
            m_LoginID = NETClient.LoginWithHighLevelSecurity(task.IP, port, task.UserName, task.Password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref stDevInfo);
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("ReadOneUser/ConnectDevice:" + NETClient.GetLastError());
                Data.UpdateTask(task.TaskId, 2, -1, NETClient.GetLastError());
                return false;
            }
            Log.AddLog("Conexión con " + task.IP + " Exitosa!");
            return true;
        }

        /// <summary>
        /// Opens a user search, pages through the results in blocks of QueryNum, and keeps only the
        /// users whose trimmed ID text equals task.IdIni. If the search cannot be opened, it logs
        /// the error and returns with the list unchanged.
        /// </summary>
        public void GetAllUser()
        {
            NET_IN_USERINFO_START_FIND inParam = new NET_IN_USERINFO_START_FIND();
            // Each SDK struct carries its own byte size in dwSize, set before the struct is handed
            // to the call.
            inParam.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_USERINFO_START_FIND));

            NET_OUT_USERINFO_START_FIND outParam = new NET_OUT_USERINFO_START_FIND();
            outParam.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_USERINFO_START_FIND));
            outParam.nTotalCount = 0;                                                                           // 返回值为0时，需要真正的总数量，此时要调用获取总数接口 / when return value is 0, need the real total count in which need to call get count interface
            outParam.nCapNum = 50;    // 查询界面控件能显示的记录数量 / the limit count that can be showed by the view

            // The search is opened with a 5000 ms timeout, using the login handle from
            // ConnectDevice.
            this.m_FindUserID = NETClient.StartFindUserInfo(this.m_LoginID, ref inParam, ref outParam, 5000);
            if (IntPtr.Zero == m_FindUserID)
            {
                Log.AddLog("ReadAllUsers/GetAllUser:" + NETClient.GetLastError());
                return;
            }

            /// 每次查询记录集数量 / Query quantity for every time
            NET_IN_USERINFO_DO_FIND findInput = new NET_IN_USERINFO_DO_FIND();
            findInput.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_USERINFO_DO_FIND));
            findInput.nCount = QueryNum;

            NET_OUT_USERINFO_DO_FIND findOutput = new NET_OUT_USERINFO_DO_FIND();
            findOutput.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_USERINFO_DO_FIND));
            findOutput.nMaxNum = QueryNum;

            // Managed array of default structs; it is used only to initialise the unmanaged slots
            // below.
            NET_ACCESS_USER_INFO[] userInfos = new NET_ACCESS_USER_INFO[findOutput.nMaxNum];
            // One unmanaged block holds QueryNum structs back to back, and the device writes its
            // results there through pstuInfo.
            IntPtr IntPtrUserInfos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)) * findOutput.nMaxNum);

            // Each slot, at offset i times the struct size, is filled from a default struct before
            // the buffer is passed to the device.
            for (int i = 0; i < findOutput.nMaxNum; i++)
            {
                IntPtr slotPtr = IntPtrUserInfos + i * Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO));
                if (userInfos[i].GetType() == typeof(NET_ACCESS_USER_INFO))
                {
                    Marshal.StructureToPtr(userInfos[i], slotPtr, true);
                }
                else
                {
                    for (int j = 0; j < Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)); j++)
                    {
                        Marshal.WriteByte(slotPtr, j, 0);
                    }
                }
            }

            findOutput.pstuInfo = IntPtrUserInfos;
            int index = 0;
            // The loop ends when DoFindUserInfo returns false or, at the end of the search, returns
            // no user.
            while (true)
            {  // 从0开始，每次查询Count条记录 / From 0, every time query Count lines record
                // The start index advances by the number of records returned. For example, with
                // QueryNum 10 and full pages, the calls start at 0, 10, 20 and so on, until a call
                // fails or returns no records.
                findInput.nStartNo = index;
                if (!NETClient.DoFindUserInfo(m_FindUserID, ref findInput, ref findOutput, 100000) || findOutput.nRetNum <= 0)
                {
                    break;
                }

                if (findOutput.nRetNum > 0)
                {
                    index += findOutput.nRetNum;
                    for (int i = 0; i < findOutput.nRetNum; ++i)
                    {
                        // Record i is read back from offset i times the struct size from the start
                        // of the buffer.
                        NET_ACCESS_USER_INFO info = (NET_ACCESS_USER_INFO)Marshal.PtrToStructure(IntPtr.Add(findOutput.pstuInfo, Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO)) * i), typeof(NET_ACCESS_USER_INFO));
                        // The match is a string comparison after trimming whitespace, so an ID of
                        // "007" does not match IdIni 7, because 7.ToString() gives "7".
                        if (info.szUserID.Trim() == task.IdIni.ToString()) userInfoList.Add(info);
                    }
                }
            }

            // Closing the search and freeing the buffer happen after the loop, whatever ended it.
            // The buffer must stay allocated through every DoFindUserInfo call, because the device
            // writes into it.
            NETClient.StopFindUserInfo(m_FindUserID);
            Marshal.FreeHGlobal(IntPtrUserInfos);
        }

        /// <summary>
        /// Returns the number of listed users. This count includes users whose ID is not a positive
        /// integer: they still have their face and fingerprint files fetched, but they get no
        /// database row. For example, an ID of "abc" parses to 0, so it is counted but skipped.
        /// </summary>
        public int AddUsersToDb()
        {
            int total = 0;
            foreach (NET_ACCESS_USER_INFO userInfo in userInfoList)
            {
                total += 1;
                // The face and the fingerprints are each fetched with a separate device call,
                // before the database write, and only when the task's flag is set.
                if (task.isFace) SaveFace(userInfo.szUserID);
                if (task.isFP) SaveFp(userInfo.szUserID);
                int userId;
                // Text that does not parse as an integer becomes 0, which the check below treats
                // the same as a non-positive ID.
                if (!int.TryParse(userInfo.szUserID, out userId))
                    userId = 0;

                if (userId > 0)
                {

                    // The file names follow the terminal's ID, as SaveFace and SaveFp write them. For
                    // example, user 125 gives 125_0.dat, 125_1.dat, 125_2.dat and 125.jpg. They are
                    // set whether or not those files exist.
                    User u = new User()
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
                    // Upserts by UserID: an existing user is updated, otherwise inserted.
                    if (Data.ExistsUser(u.UserID)) Data.UpdateUser(u); else Data.InsertUser(u);

                    // The employee row is only inserted when missing; an existing one is left as
                    // is.
                    if (!Data.ExistsEmpleado(u.UserID)) Data.InsertEmpleado(u);
                }
            }
            return total;
        }
        /// <summary>
        /// Asks the device for one user's face data and, on success, decodes the first returned
        /// photo as an image and saves it to tmp/&lt;id&gt;.jpg, replacing any earlier file. It
        /// needs the login handle from ConnectDevice.
        /// </summary>
        private void SaveFace(string szUserID)
        {
            NET_IN_ACCESS_FACE_SERVICE_GET inParam = new NET_IN_ACCESS_FACE_SERVICE_GET();
            inParam.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_GET));
            inParam.nUserNum = 1;
            // Only the first entry of the array is filled, and nUserNum of 1 marks one user in the
            // request.
            inParam.szUserID = new NET_IN_ACCESS_FACE_SERVICE_UserID[100];
            inParam.szUserID[0] = new NET_IN_ACCESS_FACE_SERVICE_UserID { userID = szUserID };

            NET_OUT_ACCESS_FACE_SERVICE_GET outParam = new NET_OUT_ACCESS_FACE_SERVICE_GET();
            outParam.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_GET));
            outParam.nMaxRetNum = 1;
            // The face result and the fail code are received in unmanaged blocks that this method
            // allocates and frees itself.
            outParam.pFaceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO)));

            outParam.pFailCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_EM_FAILCODE)));

            NET_ACCESS_FACE_INFO outInfo = new NET_ACCESS_FACE_INFO();
            outInfo.nInFacePhotoLen = new int[5];
            outInfo.pFacePhoto = new IntPtr[5];

            // Offers five zero-filled photo buffers of 102400 bytes each; their pointers are kept
            // in photoBuffers so they can be freed after the call.
            for (int i = 0; i < 5; i++)
            {
                outInfo.nInFacePhotoLen[i] = 102400;
                IntPtr ptrBin = Marshal.AllocHGlobal(102400);
                for (int x = 0; x < 102400; x++)
                {
                    Marshal.WriteByte(ptrBin, x, 0);
                }
                outInfo.pFacePhoto[i] = ptrBin;
            }

            Marshal.StructureToPtr(outInfo, outParam.pFaceInfo, true);
            IntPtr[] photoBuffers = outInfo.pFacePhoto;


            NET_EM_FAILCODE failcode = new NET_EM_FAILCODE();
            Marshal.StructureToPtr(failcode, outParam.pFailCode, true);

            // The call takes raw pointers, so the in and out structs are copied to unmanaged
            // memory, and the reply is read back from pOutParam.
            IntPtr pInparam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_GET)));
            Marshal.StructureToPtr(inParam, pInparam, true);

            IntPtr pOutParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_GET)));
            Marshal.StructureToPtr(outParam, pOutParam, true);

            bool bRet = NETClient.OperateAccessFaceService(m_LoginID, EM_NET_ACCESS_CTL_FACE_SERVICE.GET, pInparam, pOutParam, 5000);

            NET_OUT_ACCESS_FACE_SERVICE_GET retOutparam = (NET_OUT_ACCESS_FACE_SERVICE_GET)Marshal.PtrToStructure(pOutParam, typeof(NET_OUT_ACCESS_FACE_SERVICE_GET));
            // On failure, the fail code decides the log: NOERROR logs the SDK's last error,
            // UNKNOWN logs nothing, and any other code logs its text from GetFailCodeMsg.
            if (!bRet)
            {
                failcode = (NET_EM_FAILCODE)Marshal.PtrToStructure(retOutparam.pFailCode, typeof(NET_EM_FAILCODE));
                if (failcode.emCode == EM_FAILCODE.NOERROR)
                {
                    Log.AddLog("No se pudo recuperar el Rostro de la terminal:" + NETClient.GetLastError());
                }
                else if (failcode.emCode != EM_FAILCODE.UNKNOWN)
                {
                    Log.AddLog("No se pudo recuperar el Rostro de la terminal:" + GetFailCodeMsg(failcode.emCode));
                }
            }
            else
            {
                outInfo = (NET_ACCESS_FACE_INFO)Marshal.PtrToStructure(retOutparam.pFaceInfo, typeof(NET_ACCESS_FACE_INFO));

                // Only the first photo is saved, using the length the device reports in
                // nOutFacePhotoLen[0].
                if (outInfo.nFacePhoto > 0)
                {
                    byte[] facePhotoBytes = new byte[outInfo.nOutFacePhotoLen[0]];
                    Marshal.Copy(outInfo.pFacePhoto[0], facePhotoBytes, 0, outInfo.nOutFacePhotoLen[0]);
                    using (MemoryStream ms = new MemoryStream(facePhotoBytes))
                    {
                        // Any decode or file error is swallowed, so a bad photo leaves no file and
                        // no log entry.
                        try
                        {
                            using (Image returnImg = Image.FromStream(ms))
                            {
                                // The path is relative, so tmp/ is resolved against the process's
                                // current directory.
                                string path = "tmp/" + szUserID + ".jpg";
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                                returnImg.Save(path);
                            }
                        }
                        catch { }
                    }
                }
            }

            // Every block handed to the device above is released, whatever the answer.
            foreach (IntPtr photoBuffer in photoBuffers)
            {
                Marshal.FreeHGlobal(photoBuffer);
            }
            Marshal.FreeHGlobal(outParam.pFaceInfo);
            Marshal.FreeHGlobal(outParam.pFailCode);
            Marshal.FreeHGlobal(pInparam);
            Marshal.FreeHGlobal(pOutParam);
        }
        /// <summary>
        /// Asks the device for one user's fingerprints. On success it writes each packet, encoded
        /// as Base64 text in ASCII, to tmp/&lt;id&gt;_&lt;i&gt;.dat, numbering from 0. The files
        /// therefore hold text rather than the raw packet bytes. On failure it only logs the error.
        /// </summary>
        private void SaveFp(string szUserID)
        {
            // 查询指纹 / Get finger print info

            NET_IN_ACCESS_FINGERPRINT_SERVICE_GET inGet = new NET_IN_ACCESS_FINGERPRINT_SERVICE_GET();
            inGet.dwSize = Function.GetDwSize(ref inGet);
            inGet.szUserID = szUserID.Trim();                                                // 用户ID / userID

            NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET outGet = new NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET();
            outGet.dwSize = Function.GetDwSize(ref outGet);
            // 1024 * 1024 * 20 is 20,971,520 bytes, allocated below as the receive buffer.
            outGet.nMaxFingerDataLength = 1024 * 1024 * 20;                                  // 1024 * 1024 * 20 为默认接收的指纹数据大小，根据这个大小分配内存，下面的例子根据这个大小申请内存块 / default uploaded fingerprint data size is 1024 * 1024 * 20, and allocate the memory according to this size, the following example is according to this size allocate memory block
            outGet.pbyFingerData = Function.Allocate(outGet.nMaxFingerDataLength);

            IntPtr pInParam = Function.StructToIntPtr(ref inGet);
            IntPtr pOutParam = Function.StructToIntPtr(ref outGet);

            // The device call runs with a 3000 ms timeout.
            if (NETClient.OperateAccessFingerprintService(m_LoginID, EM_ACCESS_CTL_FINGERPRINT_SERVICE.GET, pInParam, pOutParam, 3000))
            {
                Function.IntPtrToStruct(pOutParam, ref outGet);
                for (int i = 0; i < outGet.nRetFingerPrintCount; ++i)
                {
                    // Packets are laid out back to back in pbyFingerData; for example, with a
                    // packet length of 500, packet 2 starts at byte 1000.
                    byte[] finger = new byte[outGet.nSinglePacketLength];
                    Marshal.Copy(outGet.pbyFingerData + i * outGet.nSinglePacketLength, finger, 0, finger.Length);
                    
                    // Base64 turns every 3 bytes into 4 characters, so a 500-byte packet becomes
                    // 668 characters.
                    string base64String = Convert.ToBase64String(finger, 0, outGet.nSinglePacketLength);
                    string path = "tmp/" + szUserID + "_" + i.ToString() + ".dat";
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        // 将Base64字符串转换为字节数组，然后写入文件 / Convert Base64 string to an array of bytes, and then write to the file  
                        byte[] fingerBytes = System.Text.Encoding.ASCII.GetBytes(base64String);
                        fs.Write(fingerBytes, 0, fingerBytes.Length);
                    }
                }
            }
            else
            {
                Log.AddLog("Error al recuperar la Huella Digital. NetSDK error: " + Function.GetLastError());
            }

            // 释放指针申请的内存 / Free memory which  pointer applies
            Function.Free(outGet.pbyFingerData);
            Function.Free(pInParam);
            Function.Free(pOutParam);

        }

        /// <summary>
        /// Maps a fail code to its name followed by a description in parentheses. NOERROR yields an
        /// empty string, and any code not listed falls to the default, which gives the same text as
        /// UNKNOWN.
        /// </summary>
        private string GetFailCodeMsg(EM_FAILCODE em)
        {
            string str = "";
            switch (em)
            {
                case EM_FAILCODE.UNKNOWN:
                    str = "UNKNOWN(未知错误)";
                    break;
                case EM_FAILCODE.INVALID_PARAM:
                    str = "INVALID_PARAM(参数错误)";
                    break;
                case EM_FAILCODE.INVALID_PASSWORD:
                    str = "INVALID_PASSWORD(无效密码)";
                    break;
                case EM_FAILCODE.INVALID_FP:
                    str = "INVALID_FP(无效指纹数据)";
                    break;
                case EM_FAILCODE.INVALID_FACE:
                    str = "INVALID_FACE(无效人脸数据)";
                    break;
                case EM_FAILCODE.INVALID_CARD:
                    str = "INVALID_CARD(无效卡数据)";
                    break;
                case EM_FAILCODE.INVALID_USER:
                    str = "INVALID_USER(无效人数据)";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBSERVICE:
                    str = "FAILED_GET_SUBSERVICE(能力集子服务获取失败)";
                    break;
                case EM_FAILCODE.FAILED_GET_METHOD:
                    str = "FAILED_GET_METHOD(获取组件的方法集失败)";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBCAPS:
                    str = "FAILED_GET_SUBCAPS(获取资源实体能力集失败)";
                    break;
                case EM_FAILCODE.ERROR_INSERT_LIMIT:
                    str = "ERROR_INSERT_LIMIT(已达插入上限)";
                    break;
                case EM_FAILCODE.ERROR_MAX_INSERT_RATE:
                    str = "ERROR_MAX_INSERT_RATE(已达最大插入速度)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FP:
                    str = "FAILED_ERASE_FP(清除指纹数据失败)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FACE:
                    str = "FAILED_ERASE_FACE(清除人脸数据失败)";
                    break;
                case EM_FAILCODE.FAILED_ERASE_CARD:
                    str = "FAILED_ERASE_CARD(清除卡数据失败)";
                    break;
                case EM_FAILCODE.NO_RECORD:
                    str = "NO_RECORD(没有记录)";
                    break;
                case EM_FAILCODE.NOMORE_RECORD:
                    str = "NOMORE_RECORD(查找到最后，没有更多记录)";
                    break;
                case EM_FAILCODE.RECORD_ALREADY_EXISTS:
                    str = "RECORD_ALREADY_EXISTS(下发卡或指纹时，数据重复)";
                    break;
                case EM_FAILCODE.MAX_FP_PERUSER:
                    str = "MAX_FP_PERUSER(超过个人最大指纹记录数)";
                    break;
                case EM_FAILCODE.MAX_CARD_PERUSER:
                    str = "MAX_CARD_PERUSER(超过个人最大卡片记录数)";
                    break;
                case EM_FAILCODE.EXCEED_MAX_PHOTOSIZE:
                    str = "EXCEED_MAX_PHOTOSIZE(超出最大照片大小)";
                    break;
                case EM_FAILCODE.INVALID_USERID:
                    str = "INVALID_USERID(用户ID无效(未找到客户))";
                    break;
                case EM_FAILCODE.EXTRACTFEATURE_FAIL:
                    str = "EXTRACTFEATURE_FAIL(提取人脸特征失败)";
                    break;
                case EM_FAILCODE.PHOTO_EXIST:
                    str = "PHOTO_EXIST(人脸照片已存在)";
                    break;
                case EM_FAILCODE.PHOTO_OVERFLOW:
                    str = "PHOTO_OVERFLOW(超出最大人脸照片数)";
                    break;
                case EM_FAILCODE.INVALID_PHOTO_FORMAT:
                    str = "INVALID_PHOTO_FORMAT(照片格式无效)";
                    break;
                case EM_FAILCODE.EXCEED_ADMINISTRATOR_LIMIT:
                    str = "EXCEED_ADMINISTRATOR_LIMIT(超出管理员人数限制)";
                    break;
                case EM_FAILCODE.NOERROR:
                    break;
                default:
                    str = "UNKNOWN(未知错误)";
                    break;
            }
            return str;
        }
}
}
