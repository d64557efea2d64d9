/*
 * Holds the data passed around the program as plain structs with public fields and no behavior:
 * attendance records, users, terminals, tasks and process results, plus the Add/Modify operation
 * enum. Because they are structs, they are copied whenever they are assigned or passed. So
 * WriteUsers works on its own copy of a Task, reading the device address, credentials, TaskId and
 * the isFace and isFP flags from it.
 */
using System;
using FirebirdSql.Data.FirebirdClient;


namespace ServidorAccesoMelnonex
{
    public enum EM_OperateType : int
    {
        /// <summary>
        /// Explicit values keep the stored integers fixed even if members are reordered.
        /// </summary>
        Add = 0,
        Modify = 1,

    }

    public struct Record
    {
        public int UserID;
        public DateTime AttDate;
        public int Door;
        public int VerifyMethod;
        public string Temperature;
        public string IP;
        public string Serial;
    }

    public struct ProcessResult
    {
        public int Status;
        public int Result;
        public string ResultMessage;
    }

    public struct User
    {
        public int UserID;
        public DateTime UltimaActualizacion ;
        /// <summary>
        /// WriteUsers trims Name and Psw, so a null in either ends that upload at this user.
        /// </summary>
        public string Name ;
        public int UserType ;
        public int UserStatus;
        public int UserTime;
        public string Psw;
        public int DoorNum;
        /// <summary>
        /// WriteUsers sends this value as the first time-section entry, with the section count
        /// fixed at 1.
        /// </summary>
        public int TimeSectionNum;
        public int SpecialDaysScheduleNum;
        public DateTime ValidBeginTime;
        public DateTime ValidEndTime;
        public int Authority;
        public string Department;
        public int UserTimeSectionsNum;
        public DateTime StartTimeInPeriodOfValidity;
        public int AuthOverdueTime;
        public int HolidayGroupIndex;
        public DateTime UpdateTime;
        public string FP0;
        public string FP1;
        public string FP2;
        public string FileFace;
    }

    /// <summary>
    /// One terminal row of Terminales, as the monitor connects to it.
    /// </summary>
    public struct Station
    {
        public int Estacion;
        public string Serial;
        public string IP;
        public int Port;
        public string UserName;
        public string Password;
    }

    public struct Task
    {
        public int TaskId;
        public DateTime TaskDate;
        public int Estacion;
        public string Serial;
        public string IP;
        public int Port;
        public string UserName;
        public string Password;
        public DateTime DateIni;
        public DateTime DateEnd;
        public int IdIni;
        public int IdEnd;
        public int Type;
        public int Status;
        public int Result;
        public DateTime ResultDate;
        public string ResultMessage;
        public bool isFace ;
        public bool isFP;
    }
}
