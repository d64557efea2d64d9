// Stand-in for the terminal SDK (NetSDKCS): the structs, enums, delegates and exception that this
// project's code uses, written from its calls only. The layouts are this stand-in's own; they only
// have to marshal the same way on both sides of a call.
using System;
using System.Runtime.InteropServices;

namespace NetSDKCS
{
    public class NETClientExcetion : Exception
    {
        public NETClientExcetion(string message) : base(message) { }
    }

    public delegate void fDisConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser);
    public delegate void fHaveReConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser);
    public delegate void fDownLoadPosCallBack(IntPtr lPlayHandle, uint dwTotalSize, uint dwDownLoadSize, IntPtr dwUser);
    public delegate void fDataCallBack(IntPtr lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser);
    /// <summary>One event: its type, a pointer to its info struct, the picture and its size, the user data.</summary>
    public delegate void fAnalyzerDataCallBack(uint dwEventType, IntPtr pEventInfo, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser);

    public enum EM_LOGIN_SPAC_CAP_TYPE { TCP = 0 }
    public enum EM_DEVICE_STATE { SOFTWARE = 1, NETINTERFACE = 2 }
    public enum EM_DEVCAP_TYPE { ACCESSCONTROL_CAPS = 1 }
    public enum EM_NET_RECORD_TYPE { ACCESSCTLCARDREC_EX = 1 }
    public enum EM_NET_ACCESS_CTL_FACE_SERVICE { INSERT = 0, GET = 1, REMOVE = 2 }
    public enum EM_ACCESS_CTL_FINGERPRINT_SERVICE { GET = 1 }
    public enum EM_EVENT_IVS_TYPE : uint { ALL = 1, ACCESS_CTL = 2 }
    public enum EM_USEDEV_MODE { RECORD_STREAM_TYPE = 1 }
    public enum PlayBackType { Stop = 1 }
    /// <summary>
    /// In this stub EM_USER_TYPE, EM_ATTENDANCE_AUTHORITY and EM_DOOROPEN_METHOD declare no
    /// members, so their values exist only as numbers cast in and out. The SDK's enums name their
    /// values.
    /// </summary>
    public enum EM_USER_TYPE { }
    public enum EM_ATTENDANCE_AUTHORITY { }
    public enum EM_DOOROPEN_METHOD { }

    public enum EM_FAILCODE
    {
        NOERROR = 0,
        UNKNOWN,
        INVALID_PARAM,
        INVALID_PASSWORD,
        INVALID_FP,
        INVALID_FACE,
        INVALID_CARD,
        INVALID_USER,
        FAILED_GET_SUBSERVICE,
        FAILED_GET_METHOD,
        FAILED_GET_SUBCAPS,
        ERROR_INSERT_LIMIT,
        ERROR_MAX_INSERT_RATE,
        FAILED_ERASE_FP,
        FAILED_ERASE_FACE,
        FAILED_ERASE_CARD,
        NO_RECORD,
        NOMORE_RECORD,
        RECORD_ALREADY_EXISTS,
        MAX_FP_PERUSER,
        MAX_CARD_PERUSER,
        EXCEED_MAX_PHOTOSIZE,
        INVALID_USERID,
        EXTRACTFEATURE_FAIL,
        PHOTO_EXIST,
        PHOTO_OVERFLOW,
        INVALID_PHOTO_FORMAT,
        EXCEED_ADMINISTRATOR_LIMIT,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_TIME
    {
        public uint dwYear;
        public uint dwMonth;
        public uint dwDay;
        public uint dwHour;
        public uint dwMinute;
        public uint dwSecond;

        public static NET_TIME FromDateTime(DateTime dt)
        {
            return new NET_TIME { dwYear = (uint)dt.Year, dwMonth = (uint)dt.Month, dwDay = (uint)dt.Day, dwHour = (uint)dt.Hour, dwMinute = (uint)dt.Minute, dwSecond = (uint)dt.Second };
        }

        /// <summary>A time never set (all zero) reads as DateTime.MinValue.</summary>
        public DateTime ToDateTime()
        {
            if (dwYear == 0)
                return DateTime.MinValue;
            return new DateTime((int)dwYear, (int)dwMonth, (int)dwDay, (int)dwHour, (int)dwMinute, (int)dwSecond);
        }
    }

    /// <summary>
    /// This struct is empty in this stub, so logging in hands back no device details. The SDK's
    /// struct carries the device's serial number, type and channel counts.
    /// </summary>
    public struct NET_DEVICEINFO_Ex { }
    public struct NET_LOG_SET_PRINT_INFO { public uint dwSize; }
    public struct NET_PARAM { public int nWaittime; public int nConnectTime; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_DEV_VERSION_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szDevSerialNo;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_DEV_NETINTERFACE_INFO
    {
        public int dwSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szIP;
    }

    public struct NET_IN_SYSTEM_INFO { public uint dwSize; }
    public struct NET_OUT_SYSTEM_INFO { public uint dwSize; }
    public struct NET_IN_AC_CAPS { public uint dwSize; }

    public struct NET_SPECIALDAYS_SCHEDULE_CAPS
    {
        public bool bSupport;
        public int nMaxSpecialDaysSchedules;
        public int nMaxTimePeriodsPerDay;
        public int nMaxSpecialDayGroups;
        public int nMaxDaysInSpecialDayGroup;
    }

    public struct NET_AC_CAPS
    {
        public int nChannels;
        public bool bSupAccessControlAlarmRecord;
        public int nCustomPasswordEncryption;
        /// <summary>0 unknown, 1 not supported, 2 supported.</summary>
        public int nSupportFingerPrint;
        public bool bHasCardAuth;
        public bool bHasFaceAuth;
        public bool bOnlySingleDoorAuth;
        public bool bAsynAuth;
        public bool bUserlsoLate;
        public int nMaxInsertRate;
        public NET_SPECIALDAYS_SCHEDULE_CAPS stuSpecialDaysSchedule;
    }

    public struct NET_ACCESS_USER_CAPS { public int nMaxInsertRate; public int nMaxUsers; public int nMaxFingerPrintsPerUser; public int nMaxCardsPerUser; }
    public struct NET_ACCESS_CARD_CAPS { public int nMaxInsertRate; public int nMaxCards; }
    public struct NET_ACCESS_FINGERPRINT_CAPS { public int nMaxInsertRate; public int nMaxFingerprintSize; public int nMaxFingerprint; }

    public struct NET_ACCESS_FACE_CAPS
    {
        public int nMaxInsertRate;
        public int nMaxFace;
        public int nRecognitionType;
        public int nMinPhotoSize;
        public int nMaxPhotoSize;
        public int nMaxGetPhotoNumber;
        public bool bIsSupportGetPhoto;
    }

    public struct NET_OUT_AC_CAPS
    {
        public uint dwSize;
        public NET_AC_CAPS stuACCaps;
        public NET_ACCESS_USER_CAPS stuUserCaps;
        public NET_ACCESS_CARD_CAPS stuCardCaps;
        public NET_ACCESS_FINGERPRINT_CAPS stuFingerprintCaps;
        public NET_ACCESS_FACE_CAPS stuFaceCaps;
    }

    public struct NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX
    {
        public uint dwSize;
        public bool bTimeEnable;
        public NET_TIME stStartTime;
        public NET_TIME stEndTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_RECORDSET_ACCESS_CTL_CARDREC
    {
        public uint dwSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
        public NET_TIME stuTime;
        public int nDoor;
        public EM_DOOROPEN_METHOD emMethod;
        public bool bStatus;
    }

    /// <summary>The info of an access-control event handed to fAnalyzerDataCallBack.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_CTL_EVENT_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
        public NET_TIME stuTime;
        public int nDoor;
        public EM_DOOROPEN_METHOD emOpenMethod;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_USER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szName;
        public EM_USER_TYPE emUserType;
        public int nUserStatus;
        public int nUserTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szPsw;
        public int nDoorNum;
        public int nTimeSectionNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public int[] nTimeSectionNo;
        public int nSpecialDaysScheduleNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public int[] nSpecialDaysSchedule;
        public NET_TIME stuValidBeginTime;
        public NET_TIME stuValidEndTime;
        public EM_ATTENDANCE_AUTHORITY emAuthority;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szDepartment;
        public int nUserTimeSectionsNum;
        public NET_TIME stuStartTimeInPeriodOfValidity;
        public int nAuthOverdueTime;
        public int nHolidayGroupIndex;
        public NET_TIME stuUpdateTime;
        public bool bFirstEnter;
        public int nFirstEnterDoorsNum;
    }

    public struct NET_IN_USERINFO_START_FIND { public uint dwSize; }
    public struct NET_OUT_USERINFO_START_FIND { public uint dwSize; public int nTotalCount; public int nCapNum; }
    public struct NET_IN_USERINFO_DO_FIND { public uint dwSize; public int nStartNo; public int nCount; }
    public struct NET_OUT_USERINFO_DO_FIND { public uint dwSize; public int nRetNum; public IntPtr pstuInfo; public int nMaxNum; }

    public struct NET_EM_FAILCODE { public EM_FAILCODE emCode; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_IN_ACCESS_FACE_SERVICE_UserID
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string userID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_FACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
        public int nFacePhoto;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public int[] nInFacePhotoLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public int[] nOutFacePhotoLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public IntPtr[] pFacePhoto;
    }

    public struct NET_IN_ACCESS_FACE_SERVICE_GET
    {
        public uint dwSize;
        public int nUserNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public NET_IN_ACCESS_FACE_SERVICE_UserID[] szUserID;
    }

    public struct NET_OUT_ACCESS_FACE_SERVICE_GET { public uint dwSize; public int nMaxRetNum; public IntPtr pFaceInfo; public IntPtr pFailCode; }
    public struct NET_IN_ACCESS_FACE_SERVICE_INSERT { public uint dwSize; public int nFaceInfoNum; public IntPtr pFaceInfo; }
    public struct NET_OUT_ACCESS_FACE_SERVICE_INSERT { public uint dwSize; public int nMaxRetNum; public IntPtr pFailCode; }

    public struct NET_IN_ACCESS_FACE_SERVICE_REMOVE
    {
        public uint dwSize;
        public int nUserNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public NET_IN_ACCESS_FACE_SERVICE_UserID[] szUserID;
    }

    public struct NET_OUT_ACCESS_FACE_SERVICE_REMOVE { public uint dwSize; public int nMaxRetNum; public IntPtr pFailCode; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_IN_ACCESS_FINGERPRINT_SERVICE_GET
    {
        public uint dwSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
    }

    public struct NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET
    {
        public uint dwSize;
        public int nMaxFingerDataLength;
        public IntPtr pbyFingerData;
        public int nRetFingerPrintCount;
        public int nSinglePacketLength;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_FINGERPRINT_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUserID;
        public int nPacketNum;
        public int nPacketLen;
        public IntPtr szFingerPrintInfo;
    }

    public struct NET_IN_PLAY_BACK_BY_TIME_INFO
    {
        public NET_TIME stStartTime;
        public NET_TIME stStopTime;
        public IntPtr hWnd;
        public fDownLoadPosCallBack cbDownLoadPos;
        public IntPtr dwPosUser;
        public fDataCallBack fDownLoadDataCallBack;
        public IntPtr dwDataUser;
        public int nPlayDirection;
        public int nWaittime;
    }

    public struct NET_OUT_PLAY_BACK_BY_TIME_INFO { }
    public struct NET_IN_PLAYBACK_BY_DATA_TYPE { }
}
