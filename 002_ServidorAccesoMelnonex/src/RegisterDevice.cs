/*
 * Logs in to an access-control terminal over TCP with the task's address and credentials, reads
 * its serial number and access-control capacities through the NetSDK client, and saves a text
 * summary as a device record. ConnectDevice has to succeed first, because it sets the login handle
 * that GetVersionInfo and GetAccessCaps pass to their queries. GetInfo runs both queries, which
 * fill the shared version and strCap fields, joins them into info and hands that to Register,
 * which updates or inserts by serial. A failed login marks the task through Data.UpdateTask, while
 * later failures come back as a ProcessResult with Result -1.
 */
using System;
using System.Runtime.InteropServices;
using NetSDKCS;

namespace ServidorAccesoMelnonex
{
    class RegisterDevice
    {
        /// <summary>
        /// Length of the interface array passed to the network-interface query; each slot gets its
        /// dwSize set before the call.
        /// </summary>
        const int MaxNetInterfaces = 64;

        /// <summary>
        /// Supplies IP, port, user name and password, and receives the serial read from the device.
        /// </summary>
        Task task;
        /// <summary>
        /// Login handle; it stays IntPtr.Zero until ConnectDevice succeeds, and the SDK returns
        /// zero when the login fails.
        /// </summary>
        IntPtr m_LoginID = IntPtr.Zero;

        /// <summary>
        /// Holds the bare serial after a successful version query, then GetInfo rewrites it with a
        /// "Serial: " prefix.
        /// </summary>
        string version;
        string strCap;
        /// <summary>
        /// Text written to the database: the serial line and the capacity block joined by a blank
        /// line.
        /// </summary>
        string info;

        public RegisterDevice(Task t)
        {
            task = t;
        }

        public bool ConnectDevice()
        {
            // The SDK login takes the port as a ushort.
            ushort port = (ushort)task.Port;
            Log.AddLog(task.IP + " " + task.UserName);

            NET_DEVICEINFO_Ex stuDeviceInfo = new NET_DEVICEINFO_Ex();

            m_LoginID = NETClient.LoginWithHighLevelSecurity(task.IP, port, task.UserName, task.Password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref stuDeviceInfo);
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("RegisterDevice/ConnectDevice:" + NETClient.GetLastError());
                // Records the login error on the task with status 2 and result -1, the same codes
                // GetInfo returns on failure.
                Data.UpdateTask(task.TaskId, 2, -1, NETClient.GetLastError());
                return false;
            }

            Log.AddLog("Conexión con " + task.IP + " Exitosa!");
            return true;
        }

        public ProcessResult GetInfo()
        {


            // Both fields are cleared first, so text left from an earlier call cannot hide a
            // failed query in the emptiness check below.
            version = "";
            strCap = "";

            GetVersionInfo();
            GetAccessCaps();

            // Status is 2 on every path; only Result (0 or -1) and the message tell success from
            // failure.
            ProcessResult r = new ProcessResult() { Status = 2, Result = 0, ResultMessage = "Ok" };

            // Nothing was read when both queries failed: version holds the serial only once the
            // version query gave it, and strCap stays empty when the capacity query fails.
            if ((version + strCap).Trim().Length == 0)
            {
                r.Status = 2;
                r.Result = -1;
                r.ResultMessage = "Error al obtener la información de la Terminal";
                return r;
            }

            // The serial comes from task.Serial, which GetVersionInfo sets only when its query
            // succeeds; with serial X, info starts "Serial: X\r\n\r\nCapacidad del Dispositivo:".
            version = "Serial: " + task.Serial;
            info = version.Trim() + "\r\n\r\n" + strCap.Trim();

            if (!Register())
            {
                r.Status = 2;
                r.Result = -1;
                r.ResultMessage = "Error al registrar la Terminal en la DB";
                return r;
            }

            return r;
        }

        bool Register()
        {
            // When strCap is empty, info ends in "\r\n\r\n", and trimming removes it.
            info = info.Trim();
            // The serial decides between update and insert, so repeated registrations of one
            // terminal reuse its record.
            if (Data.ExistsSerial(task.Serial))
            {
                return Data.UpdateDevice(task, info);
            }
            else
            {
                return Data.InsertDevice(task, info);
            }
        }

        void GetVersionInfo()
        {
            NET_DEV_VERSION_INFO versionInfo = new NET_DEV_VERSION_INFO();
            object obj = versionInfo;

            // The SDK works on a boxed object, so the result must be cast back out of obj; the
            // wait time passed is 10000.
            if (!NETClient.QueryDevState(m_LoginID, EM_DEVICE_STATE.SOFTWARE, ref obj, typeof(NET_DEV_VERSION_INFO), 10000))
            {
                Log.AddLog("RegisterDevice/GetVersionInfo:" + NETClient.GetLastError());
                return;
            }

            versionInfo = (NET_DEV_VERSION_INFO)obj;
            // The serial is kept on the task as well, since Register and GetInfo read it from
            // there.
            task.Serial = versionInfo.szDevSerialNo;
            version = task.Serial;
            NET_DEV_NETINTERFACE_INFO[] inBufAddrInfo = new NET_DEV_NETINTERFACE_INFO[MaxNetInterfaces];
            for (int i = 0; i < MaxNetInterfaces; i++)
            {
                // Each element is assigned in place in the array, so the size field lands in the
                // buffer handed to the SDK.
                inBufAddrInfo[i].dwSize = Marshal.SizeOf(inBufAddrInfo[i].GetType());
            }
            // The query takes an object array, so each struct is boxed into its own slot here.
            object[] objAddr = new object[MaxNetInterfaces];
            for (int i = 0; i < MaxNetInterfaces; i++)
            {
                objAddr[i] = inBufAddrInfo[i];
            }

            // Returning here leaves the serial already stored, so GetInfo still treats the read as
            // successful.
            if (!NETClient.QueryDevState(m_LoginID, (int)EM_DEVICE_STATE.NETINTERFACE, ref objAddr, typeof(NET_DEV_NETINTERFACE_INFO), 5000))
            {
                Log.AddLog("RegisterDevice/GetVersionInfo:" + NETClient.GetLastError());
                return;
            }
            for (int i = 0; i < objAddr.Length; i++)
            {
                inBufAddrInfo[i] = (NET_DEV_NETINTERFACE_INFO)objAddr[i];
            }

            NET_IN_SYSTEM_INFO inAdd = new NET_IN_SYSTEM_INFO();
            inAdd.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_SYSTEM_INFO));
            IntPtr ptrAddrinfoIn = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_SYSTEM_INFO)));
            Marshal.StructureToPtr(inAdd, ptrAddrinfoIn, true);

            NET_OUT_SYSTEM_INFO outAdd = new NET_OUT_SYSTEM_INFO();
            outAdd.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_SYSTEM_INFO));
            IntPtr ptrAddrinfoOut = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_SYSTEM_INFO)));
            Marshal.StructureToPtr(outAdd, ptrAddrinfoOut, true);

            Marshal.FreeHGlobal(ptrAddrinfoIn);
            Marshal.FreeHGlobal(ptrAddrinfoOut);
        }

        void GetAccessCaps()
        {
            // The SDK reads dwSize to know the layout of the in and out structures.
            NET_IN_AC_CAPS inAccessCaps = new NET_IN_AC_CAPS();
            inAccessCaps.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_AC_CAPS));

            NET_OUT_AC_CAPS outAccessCaps = new NET_OUT_AC_CAPS();
            outAccessCaps.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_AC_CAPS));
            outAccessCaps.stuACCaps = new NET_AC_CAPS();
            outAccessCaps.stuUserCaps = new NET_ACCESS_USER_CAPS();
            outAccessCaps.stuCardCaps = new NET_ACCESS_CARD_CAPS();
            outAccessCaps.stuFingerprintCaps = new NET_ACCESS_FINGERPRINT_CAPS();
            outAccessCaps.stuFaceCaps = new NET_ACCESS_FACE_CAPS();

            // The structures are copied to unmanaged memory because GetDevCaps takes raw pointers;
            // StructureToPtr carries the dwSize values across.
            IntPtr inParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_AC_CAPS)));
            IntPtr outParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_AC_CAPS)));
            Marshal.StructureToPtr(inAccessCaps, inParam, true);
            Marshal.StructureToPtr(outAccessCaps, outParam, true);
            if (NETClient.GetDevCaps(m_LoginID, EM_DEVCAP_TYPE.ACCESSCONTROL_CAPS, inParam, outParam, 5000))
            {
                // The SDK wrote into the unmanaged buffer, so the result has to be copied back
                // before any field is read.
                outAccessCaps = (NET_OUT_AC_CAPS)Marshal.PtrToStructure(outParam, typeof(NET_OUT_AC_CAPS));

                strCap = "Capacidad del Dispositivo:";
                strCap += "\r\nChannels:" + outAccessCaps.stuACCaps.nChannels;
                strCap += "\r\nIsSupportAlarmRecord:" + outAccessCaps.stuACCaps.bSupAccessControlAlarmRecord;
                // A zero value adds the label without a value.
                if (outAccessCaps.stuACCaps.nCustomPasswordEncryption == 0)
                    strCap += "\r\nPasswordEncryptionType";
                else
                    strCap += "\r\nPasswordEncryptionType:" + outAccessCaps.stuACCaps.nCustomPasswordEncryption;
                // Values 0, 1 and 2 map to Unknown, NotSupport and Support; any other value adds
                // no line.
                if (outAccessCaps.stuACCaps.nSupportFingerPrint == 0)
                {
                    strCap += "\r\nSupportFingerPrint:Unknown";
                }
                else if (outAccessCaps.stuACCaps.nSupportFingerPrint == 1)
                {
                    strCap += "\r\nSupportFingerPrint:NotSupport";
                }
                else if (outAccessCaps.stuACCaps.nSupportFingerPrint == 2)
                {
                    strCap += "\r\nSupportFingerPrint:Support";
                }
                strCap += "\r\nIsSupportCardAuth:" + outAccessCaps.stuACCaps.bHasCardAuth;
                strCap += "\r\nIsSupportFaceAuth:" + outAccessCaps.stuACCaps.bHasFaceAuth;
                strCap += "\r\nIsOnlySingleDoorAuth:" + outAccessCaps.stuACCaps.bOnlySingleDoorAuth;
                strCap += "\r\nIsSupportAsynAuth:" + outAccessCaps.stuACCaps.bAsynAuth;
                strCap += "\r\nIsSupportUserlsoLate:" + outAccessCaps.stuACCaps.bUserlsoLate;
                strCap += "\r\nMaxInsertRate:" + outAccessCaps.stuACCaps.nMaxInsertRate;
                // Schedule limits are listed only when the device reports special-day schedules as
                // supported.
                if (outAccessCaps.stuACCaps.stuSpecialDaysSchedule.bSupport)
                {
                    strCap += "\r\nMaxSpecialDaysSchedules:" + outAccessCaps.stuACCaps.stuSpecialDaysSchedule.nMaxSpecialDaysSchedules;
                    strCap += "\r\nMaxTimePeriodsPerDay:" + outAccessCaps.stuACCaps.stuSpecialDaysSchedule.nMaxTimePeriodsPerDay;
                    strCap += "\r\nMaxSpecialDayGroups:" + outAccessCaps.stuACCaps.stuSpecialDaysSchedule.nMaxSpecialDayGroups;
                    strCap += "\r\nMaxDaysInSpecialDayGroup:" + outAccessCaps.stuACCaps.stuSpecialDaysSchedule.nMaxDaysInSpecialDayGroup;
                }

                // An empty "\r\n" followed by a "\r\n"-prefixed line leaves a blank line between
                // sections.
                strCap += "\r\n";
                strCap += "\r\nUserMaxInsertRate:" + outAccessCaps.stuUserCaps.nMaxInsertRate;
                strCap += "\r\nUserMaxUsers:" + outAccessCaps.stuUserCaps.nMaxUsers;
                strCap += "\r\nUserMaxFingerPrintsPerUser:" + outAccessCaps.stuUserCaps.nMaxFingerPrintsPerUser;
                strCap += "\r\nUserMaxCardsPerUser:" + outAccessCaps.stuUserCaps.nMaxCardsPerUser;

                strCap += "\r\n";
                strCap += "\r\nCardMaxInsertRate:" + outAccessCaps.stuCardCaps.nMaxInsertRate;
                strCap += "\r\nCardMaxCards:" + outAccessCaps.stuCardCaps.nMaxCards;

                strCap += "\r\n";
                strCap += "\r\nFingerprintMaxInsertRate:" + outAccessCaps.stuFingerprintCaps.nMaxInsertRate;
                strCap += "\r\nFingerprintMaxFingerprintSize:" + outAccessCaps.stuFingerprintCaps.nMaxFingerprintSize;
                strCap += "\r\nFingerprintMaxFingerprint:" + outAccessCaps.stuFingerprintCaps.nMaxFingerprint;

                strCap += "\r\n";
                strCap += "\r\nFaceMaxInsertRate:" + outAccessCaps.stuFaceCaps.nMaxInsertRate;
                strCap += "\r\nFaceMaxFace:" + outAccessCaps.stuFaceCaps.nMaxFace;
                // Zero prints the bare label, and any nonzero value prints InfraRed.
                if (outAccessCaps.stuFaceCaps.nRecognitionType == 0)
                    strCap += "\r\nTargetRecognitionType";
                else
                    strCap += "\r\nTargetRecognitionType:InfraRed";

                strCap += "\r\nFaceMinPhotoSize:" + outAccessCaps.stuFaceCaps.nMinPhotoSize;
                strCap += "\r\nFaceMaxPhotoSize:" + outAccessCaps.stuFaceCaps.nMaxPhotoSize;
                strCap += "\r\nFaceMaxGetPhotoNumber:" + outAccessCaps.stuFaceCaps.nMaxGetPhotoNumber;
                strCap += "\r\nFaceIsSupportGetPhoto:" + outAccessCaps.stuFaceCaps.bIsSupportGetPhoto;
                strCap += "\r\n";
            }
            else
            {
                Log.AddLog("RegisterDevice/GetAccessCaps:" + NETClient.GetLastError());
            }

            // Both buffers are freed on either branch, after PtrToStructure has already copied the
            // output out.
            Marshal.FreeHGlobal(inParam);
            Marshal.FreeHGlobal(outParam);
        }
    }
}
