// Stand-in for the terminal itself: one terminal is one XML file, terminales/<IP>_<Port>.xml under the
// working directory, that a person can read and edit. NETClient reads it on every call and writes
// every change back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NetSDKCS
{
    [XmlRoot("Terminal")]
    public class TerminalFile
    {
        [XmlAttribute] public string Serial = "";
        [XmlAttribute] public string UserName = "";
        [XmlAttribute] public string Password = "";
        [XmlAttribute] public bool FingerPrint;
        [XmlAttribute] public bool Face;
        [XmlElement("User")] public List<TerminalUser> Users = new List<TerminalUser>();
        [XmlElement("Record")] public List<TerminalRecord> Records = new List<TerminalRecord>();

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(TerminalFile));

        public static string PathOf(string ip, int port)
        {
            return Path.Combine("terminales", ip + "_" + port + ".xml");
        }

        public static TerminalFile Load(string path)
        {
            using (FileStream fs = File.OpenRead(path))
                return (TerminalFile)serializer.Deserialize(fs);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = File.Create(path))
                serializer.Serialize(fs, this);
        }

        public TerminalUser Find(string userID)
        {
            return Users.Find(u => u.UserID == (userID ?? "").Trim());
        }
    }

    public class TerminalUser
    {
        [XmlAttribute] public string UserID = "";
        [XmlAttribute] public string Name = "";
        [XmlAttribute] public string Password = "";
        [XmlAttribute] public int UserType;
        [XmlAttribute] public int UserStatus;
        [XmlAttribute] public int UserTime;
        [XmlAttribute] public int Authority;
        [XmlAttribute] public string Department = "";
        [XmlAttribute] public int DoorNum;
        // Lists are left out (null) when empty: an empty list attribute can't be read back.
        [XmlAttribute] public int[] TimeSections;
        [XmlAttribute] public int[] SpecialDaysSchedules;
        [XmlAttribute] public int UserTimeSectionsNum;
        [XmlAttribute] public int AuthOverdueTime;
        [XmlAttribute] public int HolidayGroupIndex;
        [XmlAttribute] public bool FirstEnter;
        [XmlAttribute] public int FirstEnterDoorsNum;
        [XmlAttribute] public DateTime ValidBegin;
        [XmlAttribute] public DateTime ValidEnd;
        [XmlAttribute] public DateTime ValidityStart;
        [XmlAttribute] public DateTime Updated;
        /// <summary>The face photo's bytes (base64 in the file); absent when the user has none.</summary>
        public byte[] Photo;
        [XmlElement("Fingerprint")] public List<byte[]> Fingerprints = new List<byte[]>();

        internal NET_ACCESS_USER_INFO ToInfo()
        {
            int[] timeSections = TimeSections ?? new int[0];
            int[] specialDaysSchedules = SpecialDaysSchedules ?? new int[0];
            NET_ACCESS_USER_INFO info = new NET_ACCESS_USER_INFO
            {
                szUserID = UserID,
                szName = Name,
                szPsw = Password,
                emUserType = (EM_USER_TYPE)UserType,
                nUserStatus = UserStatus,
                nUserTime = UserTime,
                emAuthority = (EM_ATTENDANCE_AUTHORITY)Authority,
                szDepartment = Department,
                nDoorNum = DoorNum,
                nTimeSectionNum = timeSections.Length,
                nTimeSectionNo = new int[32],
                nSpecialDaysScheduleNum = specialDaysSchedules.Length,
                nSpecialDaysSchedule = new int[128],
                nUserTimeSectionsNum = UserTimeSectionsNum,
                nAuthOverdueTime = AuthOverdueTime,
                nHolidayGroupIndex = HolidayGroupIndex,
                bFirstEnter = FirstEnter,
                nFirstEnterDoorsNum = FirstEnterDoorsNum,
                stuValidBeginTime = NET_TIME.FromDateTime(ValidBegin),
                stuValidEndTime = NET_TIME.FromDateTime(ValidEnd),
                stuStartTimeInPeriodOfValidity = NET_TIME.FromDateTime(ValidityStart),
                stuUpdateTime = NET_TIME.FromDateTime(Updated)
            };
            Array.Copy(timeSections, info.nTimeSectionNo, Math.Min(32, timeSections.Length));
            Array.Copy(specialDaysSchedules, info.nSpecialDaysSchedule, Math.Min(128, specialDaysSchedules.Length));
            return info;
        }

        /// <summary>Takes every field of the SDK's user; the photo and fingerprints stay.</summary>
        internal void Set(NET_ACCESS_USER_INFO info)
        {
            UserID = (info.szUserID ?? "").Trim();
            Name = info.szName ?? "";
            Password = info.szPsw ?? "";
            UserType = (int)info.emUserType;
            UserStatus = info.nUserStatus;
            UserTime = info.nUserTime;
            Authority = (int)info.emAuthority;
            Department = info.szDepartment ?? "";
            DoorNum = info.nDoorNum;
            TimeSections = First(info.nTimeSectionNo, info.nTimeSectionNum);
            SpecialDaysSchedules = First(info.nSpecialDaysSchedule, info.nSpecialDaysScheduleNum);
            UserTimeSectionsNum = info.nUserTimeSectionsNum;
            AuthOverdueTime = info.nAuthOverdueTime;
            HolidayGroupIndex = info.nHolidayGroupIndex;
            FirstEnter = info.bFirstEnter;
            FirstEnterDoorsNum = info.nFirstEnterDoorsNum;
            ValidBegin = info.stuValidBeginTime.ToDateTime();
            ValidEnd = info.stuValidEndTime.ToDateTime();
            ValidityStart = info.stuStartTimeInPeriodOfValidity.ToDateTime();
            Updated = info.stuUpdateTime.ToDateTime();
        }

        static int[] First(int[] values, int count)
        {
            return values == null || count <= 0 ? null : values.Take(count).ToArray();
        }
    }

    public class TerminalRecord
    {
        [XmlAttribute] public string UserID = "";
        [XmlAttribute] public DateTime Time;
        [XmlAttribute] public int Door;
        [XmlAttribute] public int Method;
        [XmlAttribute] public bool Status;
    }
}
