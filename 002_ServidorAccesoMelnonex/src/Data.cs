/*
 * Reads and writes a Firebird database for a service that manages access-control terminals. It
 * looks up terminals by serial number, hands out pending tasks and records their results, stores
 * attendance records, and syncs terminal users and employees. Every method builds its own
 * connection from Db.StringConnection() and runs one parameterized statement. Every method also
 * catches any exception, logs it through Log.AddLog tagged with the method name, and returns a
 * fallback value instead of throwing, so each statement stands alone with no transaction joining
 * them. Biometric data goes through a relative "tmp/" folder: InsertUser and UpdateUser read face
 * images and fingerprint files from it, while GetAllUsers deletes those files and rewrites them
 * from database columns.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace ServidorAccesoMelnonex
{
    /// <summary>
    /// Stateless static helpers. Nothing is cached between calls, so each call reads the database
    /// afresh and call order only matters through what the tables hold.
    /// </summary>
    class Data
    {

        /// <summary>
        /// Reads the Info text stored for the terminal with this serial and looks for a capability
        /// marker: "SupportFingerPrint:Support" for type "FP", "IsSupportFaceAuth:True" for type
        /// "Face". When no row matches, ExecuteScalar gives null and Convert.ToString turns it into
        /// an empty string, so the result is false. A database error returns true before the type
        /// is even looked at.
        /// </summary>
        public static bool TypeBiometric(String type, String Serial)
        {
            String sql = "Select  Info From Terminales Where Serial = @Serial;";
            String Info = "";

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {
                    FbCommand cmd = new FbCommand(sql, con);
                    cmd.Parameters.AddWithValue("@Serial", Serial);
                    con.Open();
                    Info = Convert.ToString(cmd.ExecuteScalar());
                    con.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("TypeBiometric:\t" + e.Message);
                return true;
            }

            // The type test is an exact, case-sensitive comparison, so "fp" or "face" falls
            // through to the final false.
            if (type == "FP")
            {
                // Both sides are upper-cased, so the marker matches in any letter case and at any
                // position in Info. For example, "...issupportfaceauth:TRUE..." passes the Face
                // check.
                if (Info.ToUpper().IndexOf("SupportFingerPrint:Support".ToUpper()) == -1)
                {
                    return false;
                }
                return true;
            }
            if (type == "Face")
            {
                if (Info.ToUpper().IndexOf("IsSupportFaceAuth:True".ToUpper()) == -1)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first Tasks row whose Status is 0, or a default Task with TaskId 0 when none
        /// is pending or the read fails, so TaskId 0 means there is nothing to run. Nothing here
        /// changes Status, so the same row comes back on every call until UpdateTask moves it off
        /// 0. Without an ORDER BY, the database decides which pending row is "first".
        /// </summary>
        public static Task GetNewTask()
        {

            // Defaults returned when no row is read: Port 37777, empty strings for the connection
            // fields and the current local time for every date.
            Task t = new Task
            {
                TaskId = 0,
                TaskDate = DateTime.Now,
                Estacion = 0,
                Serial = "",
                IP = "",
                Port = 37777,
                UserName = "",
                Password = "",
                DateIni = DateTime.Now,
                DateEnd = DateTime.Now,
                IdIni = 0,
                IdEnd = 0,
                Type = 0,
                Status = 0,
                Result = 0,
                ResultDate = DateTime.Now,
                ResultMessage = ""
            };

            String sql = "Select First 1 * From Tasks Where Status = 0;";
            String ConnectionString = Db.StringConnection();
            try
            {
                using FbConnection myconnection = new FbConnection(ConnectionString);
                FbCommand mycommand = new FbCommand(sql, myconnection);

                myconnection.Open();

                using (FbDataReader dr = mycommand.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // "First 1" plus SingleRow means the loop body runs at most once. A NULL in
                    // any column makes its Get* call throw, which sends control to the catch
                    // below.
                    while (dr.Read())
                    {
                        t.TaskId = dr.GetInt32(dr.GetOrdinal("TaskId"));
                        t.TaskDate = dr.GetDateTime(dr.GetOrdinal("TaskDate"));
                        t.Estacion = dr.GetInt32(dr.GetOrdinal("Estacion"));
                        t.Serial = dr.GetString(dr.GetOrdinal("Serial"));
                        t.IP = dr.GetString(dr.GetOrdinal("IP"));
                        t.Port = dr.GetInt32(dr.GetOrdinal("Port"));
                        t.UserName = dr.GetString(dr.GetOrdinal("UserName"));
                        t.Password = dr.GetString(dr.GetOrdinal("Password"));
                        t.DateIni = dr.GetDateTime(dr.GetOrdinal("DateIni"));
                        t.DateEnd = dr.GetDateTime(dr.GetOrdinal("DateEnd"));
                        t.IdIni = dr.GetInt32(dr.GetOrdinal("IdIni"));
                        t.IdEnd = dr.GetInt32(dr.GetOrdinal("IdEnd"));
                        t.Type = dr.GetInt32(dr.GetOrdinal("Type"));
                        t.Status = dr.GetInt32(dr.GetOrdinal("Status"));
                        t.Result = dr.GetInt32(dr.GetOrdinal("Result"));
                        t.ResultDate = dr.GetDateTime(dr.GetOrdinal("ResultDate"));
                        t.ResultMessage = dr.GetString(dr.GetOrdinal("ResultMessage"));
                    }
                }
                myconnection.Close();
            }
            catch (Exception e)
            {
                Log.AddLog("GetNewTask:\t" + e.Message);
                // TaskId is forced back to 0 because the fields copied before the failing column
                // may already hold that row's values, and TaskId 0 is what marks the result as
                // unusable.
                t.TaskId = 0;
                return t;
            }
            return t;
        }

        /// <summary>
        /// Sets the status, result code and message of one task. ResultDate is stamped by the
        /// database's current_timestamp rather than the local clock. It returns false only on an
        /// exception; a TaskId with no row changes nothing and still returns true.
        /// </summary>
        public static bool UpdateTask(int TaskId, int Status, int Result, String ResultMessage)
        {

            string UpdateSQL = "Update Tasks Set Status = @Status, Result = @Result, ResultDate = current_timestamp, ResultMessage = @ResultMessage Where TaskId = @TaskId;";
            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(UpdateSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Status", Status);
                cmd.Parameters.AddWithValue("@Result", Result);
                cmd.Parameters.AddWithValue("@ResultMessage", ResultMessage);
                cmd.Parameters.AddWithValue("@TaskId", TaskId);

                // The new connection is assigned to the command inside the using, so it is
                // disposed when the block ends, even if ExecuteNonQuery throws.
                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("UpdateTask:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the station number for a serial from HVTerminales, a different table from the
        /// Terminales table the other terminal methods use. It returns 0 when no row matches or the
        /// read fails.
        /// </summary>
        public static int GetEstacion(String serial)
        {

            String sql = "Select First 1 Estacion From HVTerminales Where Serial = @Serial;";
            int Estacion = 0;

            String ConnectionString = Db.StringConnection();
            try
            {
                using FbConnection myconnection = new FbConnection(ConnectionString);
                FbCommand mycommand = new FbCommand(sql, myconnection);
                mycommand.Parameters.AddWithValue("@Serial", serial);
                myconnection.Open();

                using (FbDataReader dr = mycommand.ExecuteReader(CommandBehavior.SingleRow))
                {
                    while (dr.Read())
                    {
                        // The value goes through its string form. A NULL Estacion becomes an empty
                        // string, int.Parse throws, and the catch leaves the result at 0.
                        Estacion = int.Parse(dr["Estacion"].ToString());
                    }
                }
                myconnection.Close();
                return Estacion;
            }
            catch (Exception e)
            {
                Log.AddLog("GetEstacion:\t" + e.Message);
            }
            return Estacion;
        }

        /// <summary>
        /// Counts Terminales rows with this serial and reports whether any exist. A database error
        /// returns true, so a failed lookup reads as "already registered".
        /// </summary>
        public static bool ExistsSerial(String Serial)
        {
            String sql = "Select Count(*) as Existe From Terminales Where Serial = @Serial;";
            int Existe = 0;

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {
                    FbCommand cmd = new FbCommand(sql, con);
                    cmd.Parameters.AddWithValue("@Serial", Serial);
                    con.Open();
                    Existe = Convert.ToInt32(cmd.ExecuteScalar());
                    con.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("ExistsSerial:\t" + e.Message);
                return true;
            }

            if (Existe == 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Gives the next free station number: the highest Estacion plus one. COALESCE turns an
        /// empty table into 0, so the first terminal gets 1; with a maximum of 7 the result is 8. A
        /// failure returns 0, not 1.
        /// </summary>
        public static int MaxEstacion()
        {
            String sql = "Select COALESCE(Max(Estacion),0) as MaxEstacion From Terminales;";
            int MaxEstacion = 0;

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {
                    FbCommand cmd = new FbCommand(sql, con);
                    con.Open();
                    // A direct unboxing cast, so it only succeeds when the driver returns the
                    // value as an Int32. Any other numeric type throws InvalidCastException, which
                    // the catch turns into 0.
                    MaxEstacion = (int)cmd.ExecuteScalar();
                    con.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("MaxEstacion:\t" + e.Message);
                return 0;
            }
            return MaxEstacion + 1;
        }

        /// <summary>
        /// Registers a new terminal from a task's connection details (serial, IP, port,
        /// credentials) plus the device's Info text. The station number comes from MaxEstacion in a
        /// separate query run before the insert.
        /// </summary>
        public static bool InsertDevice(Task t, String Info)
        {
            // If MaxEstacion hit an error it returned 0, and that 0 is inserted as the station
            // number as is.
            int Estacion = Data.MaxEstacion();

            string InsertSQL = @"Insert Into Terminales (
                    Estacion,
                    Serial,
                    Modelo,
                    IP,
                    Port,
                    Descripcion,
                    Host,
                    UserName,
                    Password,
                    Info
               ) Values(
                    @Estacion,
                    @Serial,
                    @Modelo,
                    @IP,
                    @Port,
                    @Descripcion,
                    @Host,
                    @UserName,
                    @Password,
                    @Info);";

            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(InsertSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Estacion", Estacion);
                cmd.Parameters.AddWithValue("@Serial", t.Serial);
                cmd.Parameters.AddWithValue("@Modelo", "");

                cmd.Parameters.AddWithValue("@IP", t.IP);
                cmd.Parameters.AddWithValue("@Port", t.Port);

                // Modelo and Host are stored empty. Descripcion is always "Terminal en: " followed
                // by the task's IP.
                cmd.Parameters.AddWithValue("@Descripcion", "Terminal en: " + t.IP);
                cmd.Parameters.AddWithValue("@Host", "");
                cmd.Parameters.AddWithValue("@UserName", t.UserName);
                cmd.Parameters.AddWithValue("@Password", t.Password);
                cmd.Parameters.AddWithValue("@Info", Info);

                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("InsertDevice:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites the connection fields and Info of the terminal whose Serial matches. Estacion,
        /// Descripcion and Host keep their stored values, while Modelo is reset to an empty string.
        /// It returns true even when no row matched.
        /// </summary>
        public static bool UpdateDevice(Task t, String Info)
        {

            string UpdateSQL = @"Update Terminales Set
                    Modelo = @Modelo,
                    IP = @IP,
                    Port = @Port,
                    UserName = @UserName,
                    Password = @Password,
                    Info = @Info
                Where Serial = @Serial;";
            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(UpdateSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Modelo", "");

                cmd.Parameters.AddWithValue("@IP", t.IP);
                cmd.Parameters.AddWithValue("@Port", t.Port);

                cmd.Parameters.AddWithValue("@UserName", t.UserName);
                cmd.Parameters.AddWithValue("@Password", t.Password);
                cmd.Parameters.AddWithValue("@Info", Info);
                cmd.Parameters.AddWithValue("@Serial", t.Serial);

                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("UpdateDevice:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores one attendance event. NumRecord is not passed in: Gen_ID advances the NumRecord
        /// generator by one inside the statement and uses the new value. The IP and Serial columns
        /// come from the task, that is the terminal being polled, not from the record.
        /// </summary>
        public static bool InsertRecord(Task t, Record r)
        {
            string InsertSQL = @"Insert Into Records (NumRecord,
                UserID,
                AttDate,
                Door,
                VerifyMethod,
                Temperature,
                IP,
                Serial
               ) Values(Gen_ID(NumRecord, 1),
                @UserID,
                @AttDate,
                @Door,
                @VerifyMethod,
                @Temperature,
                @IP,
                @Serial);";

            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(InsertSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", r.UserID);
                cmd.Parameters.AddWithValue("@AttDate", r.AttDate);
                cmd.Parameters.AddWithValue("@Door", r.Door);
                cmd.Parameters.AddWithValue("@VerifyMethod", r.VerifyMethod);
                cmd.Parameters.AddWithValue("@Temperature", r.Temperature);
                cmd.Parameters.AddWithValue("@IP", t.IP);
                cmd.Parameters.AddWithValue("@Serial", t.Serial);

                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("InsertRecord:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether a UsuariosTerminal row with this ID exists. As with ExistsSerial, a
        /// database error returns true.
        /// </summary>
        public static bool ExistsUser(int UserID)
        {
            String sql = "Select Count(*) as Existe From UsuariosTerminal Where ID = @UserID;";
            int Existe = 0;

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {
                    FbCommand cmd = new FbCommand(sql, con);
                    cmd.Parameters.AddWithValue("@UserID", UserID);
                    con.Open();
                    Existe = Convert.ToInt32(cmd.ExecuteScalar());
                    con.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("ExistsUser:\t" + e.Message);
                return true;
            }

            if (Existe == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts a terminal user. The optional biometric columns FP0, FP1, FP2 and the pair
        /// Foto1/Face are included only when the matching file exists under tmp/. It returns false
        /// on any failure, including a file that cannot be read or decoded.
        /// </summary>
        public static bool InsertUser(User u)
        {

            // Each file is checked once here, and the same four flags later drive the column list,
            // the value list and the parameters, which keeps the three in step. A null or empty
            // file name gives the path "tmp/", which is a folder, so File.Exists reports false and
            // that column is left out.
            bool HayFace = File.Exists("tmp/" + u.FileFace);
            bool HayFP0 = File.Exists("tmp/" + u.FP0);
            bool HayFP1 = File.Exists("tmp/" + u.FP1);
            bool HayFP2 = File.Exists("tmp/" + u.FP2);


            string InsertSQL = @"Insert Into UsuariosTerminal (
                    ID,
                    UltimaActualizacion,
                    Name,
                    UserType,
                    UserStatus,
                    UserTime,
                    Psw,
                    DoorNum,
                    TimeSectionNum,
                    SpecialDaysScheduleNum,
                    ValidBeginTime,
                    ValidEndTime,
                    Authority,
                    Department,
                    UserTimeSectionsNum,
                    StartTimeInPeriodOfValidity,
                    AuthOverdueTime,
                    HolidayGroupIndex,
                    UpdateTime";

            // Columns are appended in the same order as their placeholders below, so positions
            // line up. With only FP1 and the face present, the columns end ",FP1,Foto1, Face" and
            // the values end ",@FP1,@Foto1, @Face".
            if (HayFP0)
            {
                InsertSQL += ",FP0";
            }
            if (HayFP1)
            {
                InsertSQL += ",FP1";
            }
            if (HayFP2)
            {
                InsertSQL += ",FP2";
            }
            if (HayFace)
            {
                InsertSQL += ",Foto1, Face";
            }

            InsertSQL += @") Values(
                    @UserID,
                    @UltimaActualizacion,
                    @Name,
                    @UserType,
                    @UserStatus,
                    @UserTime,
                    @Psw,
                    @DoorNum,
                    @TimeSectionNum,
                    @SpecialDaysScheduleNum,
                    @ValidBeginTime,
                    @ValidEndTime,
                    @Authority,
                    @Department,
                    @UserTimeSectionsNum,
                    @StartTimeInPeriodOfValidity,
                    @AuthOverdueTime,
                    @HolidayGroupIndex,
                    @UpdateTime
                    ";

            if (HayFP0)
            {
                InsertSQL += ",@FP0";
            }
            if (HayFP1)
            {
                InsertSQL += ",@FP1";
            }
            if (HayFP2)
            {
                InsertSQL += ",@FP2";
            }
            if (HayFace)
            {
                InsertSQL += ",@Foto1, @Face";
            }
            InsertSQL += ");";


            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(InsertSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", u.UserID);
                cmd.Parameters.AddWithValue("@UltimaActualizacion", DateTime.Now);
                cmd.Parameters.AddWithValue("@Name", u.Name);
                cmd.Parameters.AddWithValue("@UserType", u.UserType);
                cmd.Parameters.AddWithValue("@UserStatus", u.UserStatus);
                cmd.Parameters.AddWithValue("@UserTime", u.UserTime);
                cmd.Parameters.AddWithValue("@Psw", u.Psw);
                cmd.Parameters.AddWithValue("@DoorNum", u.DoorNum);
                cmd.Parameters.AddWithValue("@TimeSectionNum", u.TimeSectionNum);
                cmd.Parameters.AddWithValue("@SpecialDaysScheduleNum", u.SpecialDaysScheduleNum);
                cmd.Parameters.AddWithValue("@ValidBeginTime", u.ValidBeginTime);
                cmd.Parameters.AddWithValue("@ValidEndTime", u.ValidEndTime);
                cmd.Parameters.AddWithValue("@Authority", u.Authority);
                cmd.Parameters.AddWithValue("@Department", u.Department);
                cmd.Parameters.AddWithValue("@UserTimeSectionsNum", u.UserTimeSectionsNum);
                cmd.Parameters.AddWithValue("@StartTimeInPeriodOfValidity", u.StartTimeInPeriodOfValidity);
                cmd.Parameters.AddWithValue("@AuthOverdueTime", u.AuthOverdueTime);
                cmd.Parameters.AddWithValue("@HolidayGroupIndex", u.HolidayGroupIndex);
                cmd.Parameters.AddWithValue("@UpdateTime", u.UpdateTime);

                if (HayFP0)
                {
                    // Fingerprint files are read as text and stored as UTF-8 bytes; GetAllUsers
                    // turns these blobs back into text files when writing them out.
                    cmd.Parameters.AddWithValue("@FP0", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP0)));
                }
                if (HayFP1)
                {
                    cmd.Parameters.AddWithValue("@FP1", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP1)));
                }
                if (HayFP2)
                {
                    cmd.Parameters.AddWithValue("@FP2", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP2)));
                }
                if (HayFace)
                {
                    // Image.FromFile requires a readable image, otherwise it throws and the insert
                    // is abandoned. The image is then re-saved in its own format, so the stored
                    // bytes are a re-encoding and not the raw file.
                    using (Image historicImage = Image.FromFile("tmp/" + u.FileFace))
                    using (var ms = new MemoryStream())
                    {
                        historicImage.Save(ms, historicImage.RawFormat);
                        cmd.Parameters.AddWithValue("@Foto1", ms.ToArray());
                        // Foto1 and Face receive the same image content, each from its own ToArray
                        // copy.
                        cmd.Parameters.AddWithValue("@Face", ms.ToArray());
                    }
                }
                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("InsertUser:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates the UsuariosTerminal row with the user's ID using the same field set as
        /// InsertUser. A biometric column is overwritten only when its file exists under tmp/, so a
        /// missing file keeps the stored value. A face photo updates only Face, not Foto1. It
        /// returns true even when no row matched.
        /// </summary>
        public static bool UpdateUser(User u)
        {

            bool HayFace = File.Exists("tmp/" + u.FileFace);
            bool HayFP0 = File.Exists("tmp/" + u.FP0);
            bool HayFP1 = File.Exists("tmp/" + u.FP1);
            bool HayFP2 = File.Exists("tmp/" + u.FP2);


            string UpdateSQL = @"Update UsuariosTerminal Set
                    UltimaActualizacion = @UltimaActualizacion,
                    Name = @Name,
                    UserType = @UserType,
                    UserStatus = @UserStatus,
                    UserTime = @UserTime,
                    Psw = @Psw,
                    DoorNum = @DoorNum,
                    TimeSectionNum = @TimeSectionNum,
                    SpecialDaysScheduleNum = @SpecialDaysScheduleNum,
                    ValidBeginTime = @ValidBeginTime,
                    ValidEndTime = @ValidEndTime,
                    Authority = @Authority,
                    Department = @Department,
                    UserTimeSectionsNum = @UserTimeSectionsNum,
                    StartTimeInPeriodOfValidity = @StartTimeInPeriodOfValidity,
                    AuthOverdueTime = @AuthOverdueTime,
                    HolidayGroupIndex = @HolidayGroupIndex,
                    UpdateTime = @UpdateTime";

            if (HayFP0)
            {
                UpdateSQL += ",FP0 = @FP0";
            }
            if (HayFP1)
            {
                UpdateSQL += ",FP1 = @FP1";
            }
            if (HayFP2)
            {
                UpdateSQL += ",FP2 = @FP2";
            }
            if (HayFace)
            {
                UpdateSQL += ", Face = @Face";
            }
            // The WHERE clause is appended only after the optional SET items, so it always ends
            // the statement whichever biometric columns were added.
            UpdateSQL += " Where ID = @UserID;";


            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(UpdateSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", u.UserID);
                cmd.Parameters.AddWithValue("@UltimaActualizacion", DateTime.Now);
                cmd.Parameters.AddWithValue("@Name", u.Name);
                cmd.Parameters.AddWithValue("@UserType", u.UserType);
                cmd.Parameters.AddWithValue("@UserStatus", u.UserStatus);
                cmd.Parameters.AddWithValue("@UserTime", u.UserTime);
                cmd.Parameters.AddWithValue("@Psw", u.Psw);
                cmd.Parameters.AddWithValue("@DoorNum", u.DoorNum);
                cmd.Parameters.AddWithValue("@TimeSectionNum", u.TimeSectionNum);
                cmd.Parameters.AddWithValue("@SpecialDaysScheduleNum", u.SpecialDaysScheduleNum);
                cmd.Parameters.AddWithValue("@ValidBeginTime", u.ValidBeginTime);
                cmd.Parameters.AddWithValue("@ValidEndTime", u.ValidEndTime);
                cmd.Parameters.AddWithValue("@Authority", u.Authority);
                cmd.Parameters.AddWithValue("@Department", u.Department);
                cmd.Parameters.AddWithValue("@UserTimeSectionsNum", u.UserTimeSectionsNum);
                cmd.Parameters.AddWithValue("@StartTimeInPeriodOfValidity", u.StartTimeInPeriodOfValidity);
                cmd.Parameters.AddWithValue("@AuthOverdueTime", u.AuthOverdueTime);
                cmd.Parameters.AddWithValue("@HolidayGroupIndex", u.HolidayGroupIndex);
                cmd.Parameters.AddWithValue("@UpdateTime", u.UpdateTime);

                if (HayFP0)
                {
                    cmd.Parameters.AddWithValue("@FP0", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP0)));
                }
                if (HayFP1)
                {
                    cmd.Parameters.AddWithValue("@FP1", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP1)));
                }
                if (HayFP2)
                {
                    cmd.Parameters.AddWithValue("@FP2", System.Text.Encoding.UTF8.GetBytes(File.ReadAllText("tmp/" + u.FP2)));
                }
                if (HayFace)
                {
                    using (Image historicImage = Image.FromFile("tmp/" + u.FileFace))
                    using (var ms = new MemoryStream())
                    {
                        historicImage.Save(ms, historicImage.RawFormat);
                        cmd.Parameters.AddWithValue("@Face", ms.ToArray());
                    }
                }
                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("UpdateUser:\t" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether an Empleados row with this ClaveEmpleado exists. A database error
        /// returns true, as in the other existence checks.
        /// </summary>
        public static bool ExistsEmpleado(int ClaveEmpleado)
        {
            String sql = "Select Count(*) as Existe From Empleados Where ClaveEmpleado = @ClaveEmpleado;";
            int Existe = 0;

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {
                    FbCommand cmd = new FbCommand(sql, con);
                    cmd.Parameters.AddWithValue("@ClaveEmpleado", ClaveEmpleado);
                    con.Open();
                    Existe = Convert.ToInt32(cmd.ExecuteScalar());
                    con.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("ExistsEmpleado:\t" + e.Message);
                return true;
            }

            if (Existe == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates an Empleados row keyed by the user's terminal ID (ClaveEmpleado = UserID) with
        /// the user's name and a hire date one year before now. Every other column is a fixed
        /// literal in the SQL: Status 0, ClavePlan 6, Sexo 'F', and empty strings or 0 elsewhere.
        /// Failures are logged under the tag "InsertEmpleados".
        /// </summary>
        public static bool InsertEmpleado(User u)
        {
            string InsertSQL = @"Insert Into Empleados ( 
				Status,
        		ClaveEmpleado, 
        		Nombre, 
                FechaDeContratacion,
        		Referencia, 
        		SeguroSocial, 
        		TipoRelacion, 
        		RFC, 
        		CURP, 
        		ApellidoPaterno, 
        		ApellidoMaterno, 
        		ClaveDepartamento, 
        		ClavePuesto, 
        		ClavePlan, 
        		Calle, 
        		Colonia, 
        		Municipio, 
        		TelefonoCasa, 
        		EMail, 
        		Sexo) Values ( 
				0, 
        		@ClaveEmpleado,
        		@Nombre,
                @FechaDeContratacion,
        		'',
        		'',
        		0,
        		'',
        		'',
        		'',
        		'',
        		0,
        		0,
        		6,
        		'',
        		'',
        		'',
        		'',
        		'',
        		'F');";

            string ConnectionString = Db.StringConnection();
            try
            {
                FbCommand cmd = new FbCommand(InsertSQL);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@ClaveEmpleado", u.UserID);
                cmd.Parameters.AddWithValue("@Nombre", u.Name);
                cmd.Parameters.AddWithValue("@FechaDeContratacion", DateTime.Now.AddYears(-1));

                using (cmd.Connection = new FbConnection(ConnectionString))
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
            }
            catch (Exception e)
            {
                Log.AddLog("InsertEmpleados:\t" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the users linked to a task through UserTasks, ordered by ID. For each user it
        /// also refreshes that user's biometric files in tmp/: &lt;ID&gt;.jpg from Face and
        /// &lt;ID&gt;_0.dat to &lt;ID&gt;_2.dat from FP0 to FP2. FileFace is always set to
        /// "&lt;ID&gt;.jpg" whether or not a photo gets written. An error outside the per-column
        /// handlers ends the read, and the users gathered so far are returned.
        /// </summary>
        public static List<User> GetAllUsers(int TaskID)
        {
            List<User> usuarios_list = new List<User>();

            // Left outer join from UserTasks: every ID listed for the task yields a row even with
            // no UsuariosTerminal match; such a row has no user to read and is passed over.
            String sql = "Select * From UserTasks UTK Left Outer Join UsuariosTerminal UT ON (UTK.ID = UT.ID) Where UTK.TaskID= @TaskID Order By UTK.ID;";

            String ConnectionString = Db.StringConnection();
            try
            {
                using (FbConnection con = new FbConnection(ConnectionString))
                {

                    FbCommand cmd = new FbCommand(sql, con);
                    cmd.Parameters.Add("@TaskID", TaskID);
                    con.Open();
                    using (FbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A matched user whose UltimaActualizacion is NULL is skipped as well.
                            // A NULL in any other column read below makes its Get* call throw,
                            // which stops the whole loop in the outer catch.
                            if (dr.IsDBNull(dr.GetOrdinal("UltimaActualizacion")))
                            {
                                continue;
                            }
                            usuarios_list.Add(
                            new User
                            {
                                UserID = dr.GetInt32(dr.GetOrdinal("ID")),
                                UltimaActualizacion = dr.GetDateTime(dr.GetOrdinal("UltimaActualizacion")),
                                Name = dr.GetString(dr.GetOrdinal("Name")),
                                UserType = dr.GetInt32(dr.GetOrdinal("UserType")),
                                UserStatus = dr.GetInt32(dr.GetOrdinal("UserStatus")),
                                UserTime = dr.GetInt32(dr.GetOrdinal("UserTime")),
                                Psw = dr.GetString(dr.GetOrdinal("Psw")),
                                DoorNum = dr.GetInt32(dr.GetOrdinal("DoorNum")),
                                TimeSectionNum = dr.GetInt32(dr.GetOrdinal("TimeSectionNum")),
                                SpecialDaysScheduleNum = dr.GetInt32(dr.GetOrdinal("SpecialDaysScheduleNum")),
                                ValidBeginTime = dr.GetDateTime(dr.GetOrdinal("ValidBeginTime")),
                                ValidEndTime = dr.GetDateTime(dr.GetOrdinal("ValidEndTime")),
                                Authority = dr.GetInt32(dr.GetOrdinal("Authority")),
                                Department = dr.GetString(dr.GetOrdinal("Department")),
                                UserTimeSectionsNum = dr.GetInt32(dr.GetOrdinal("UserTimeSectionsNum")),
                                StartTimeInPeriodOfValidity = dr.GetDateTime(dr.GetOrdinal("StartTimeInPeriodOfValidity")),
                                AuthOverdueTime = dr.GetInt32(dr.GetOrdinal("AuthOverdueTime")),
                                HolidayGroupIndex = dr.GetInt32(dr.GetOrdinal("HolidayGroupIndex")),
                                UpdateTime = dr.GetDateTime(dr.GetOrdinal("UpdateTime")),
                                FileFace = dr.GetInt32(dr.GetOrdinal("ID")).ToString() + ".jpg"
                            }
                            );
                            string UserId = dr.GetInt32(dr.GetOrdinal("ID")).ToString();

                            string archivo_photo = "tmp/" + UserId + ".jpg";
                            // Old files are deleted before any new ones are written, so a user
                            // whose column is now empty or unreadable is left with no file from an
                            // earlier run.
                            if (File.Exists(archivo_photo))
                            {
                                File.Delete(archivo_photo);
                            }

                            try
                            {
                                // A NULL Face column comes back as DBNull, so this cast throws.
                                // The catch logs the user as having no photo, and the rest of the
                                // user's data is still processed.
                                byte[] Parametro = (byte[])dr["Face"];
                                if (Parametro != null)
                                {
                                    using (MemoryStream stream = new MemoryStream(Parametro))
                                    using (Image returnImage = Image.FromStream(stream))
                                    {
                                        // The image is written under a .jpg name whatever format
                                        // the stored bytes actually hold.
                                        returnImage.Save(archivo_photo);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.AddLog("GetAllUsers|No hay registro de Biophoto " + UserId + " | " + e.Message);
                            }

                            string archivo_fp0 = "tmp/" + UserId + "_0.dat";
                            string archivo_fp1 = "tmp/" + UserId + "_1.dat";
                            string archivo_fp2 = "tmp/" + UserId + "_2.dat";
                            if (File.Exists(archivo_fp0))
                            {
                                File.Delete(archivo_fp0);
                            }
                            if (File.Exists(archivo_fp1))
                            {
                                File.Delete(archivo_fp1);
                            }
                            if (File.Exists(archivo_fp2))
                            {
                                File.Delete(archivo_fp2);
                            }
                            // Starts at 3, one for each fingerprint slot, and drops by one for
                            // each slot whose column could not be cast (NULL) or whose file could
                            // not be written. A template too short to write does not lower the
                            // count. For example, FP0 NULL, FP1 written and FP2 failing to write
                            // leaves 1, which is not logged.
                            int huellas = 3;
                            try
                            {
                                byte[] Parametro = (byte[])dr["FP0"];

                                if (Parametro != null)
                                {
                                    // The blob is decoded as ASCII, so any byte above 127 becomes
                                    // '?' in the written file.
                                    String hfp0_tmp = System.Text.Encoding.ASCII.GetString(Parametro);
                                    // A template needs more than 10 characters after trimming;
                                    // anything shorter is treated as empty, and no file is written
                                    // for that slot.
                                    if (hfp0_tmp.Trim().Length > 10)
                                    {
                                        try
                                        {
                                            File.WriteAllText(archivo_fp0, hfp0_tmp);
                                        }
                                        catch (Exception)
                                        {
                                            huellas--;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                huellas--;
                            }
                            try
                            {
                                byte[] Parametro = (byte[])dr["FP1"];

                                if (Parametro != null)
                                {
                                    String hfp1_tmp = System.Text.Encoding.ASCII.GetString(Parametro);
                                    if (hfp1_tmp.Trim().Length > 10)
                                    {
                                        try
                                        {
                                            File.WriteAllText(archivo_fp1, hfp1_tmp);
                                        }
                                        catch (Exception)
                                        {
                                            huellas--;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                huellas--;
                            }

                            try
                            {
                                byte[] Parametro = (byte[])dr["FP2"];

                                if (Parametro != null)
                                {
                                    String hfp2_tmp = System.Text.Encoding.ASCII.GetString(Parametro);
                                    if (hfp2_tmp.Trim().Length > 10)
                                    {
                                        try
                                        {
                                            File.WriteAllText(archivo_fp2, hfp2_tmp);
                                        }
                                        catch (Exception)
                                        {
                                            huellas--;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                huellas--;
                            }
                            // Logged only when all three slots failed to cast or write.
                            if (huellas < 1)
                            {
                                Log.AddLog("GetAllUsers| Usuario " + UserId + "  sin huellas registradas");
                            }
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception e)
            {
                // Rows added before the failure stay in the list, so callers can receive a partial
                // set of users without any other signal than this log line.
                Log.AddLog("GetAllUsers:\t" + e.Message);
            }
            return usuarios_list;
        }

    }
}
