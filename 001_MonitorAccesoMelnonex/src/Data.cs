/*
 * Static data-access methods that read and write a Firebird database using the connection string
 * from Db.StringConnection. Each method opens its own connection, runs one statement, and closes
 * it. Any exception is written to Log.AddLog and turned into a default result (0, "", false, true
 * or an empty or partial list), so callers never see an exception. The tables involved are a
 * pending-task queue (Tasks), devices (Terminales), access records (Records), device users
 * (UsuariosTerminal), employees (Empleados) and photos (Fotos). Face images move through a
 * relative "tmp/" folder: GetAllUsers writes tmp/<ID>.jpg, and InsertUser and UpdateUser read
 * tmp/<FileFace> back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using System.Text;
using ServidorAccesoMelnonex;

namespace MonitorAccesoMelnonex
{
    /// <summary>
    /// No connection or other state is kept between calls, so the methods do not depend on each
    /// other except in two places. InsertDevice calls MaxEstacion first, and the user methods rely
    /// on image files that GetAllUsers writes under tmp/.
    /// </summary>
    internal class Data
    {
        /// <summary>
        /// Returns the first task with Status 0, or a Task filled with defaults. TaskId stays 0
        /// both when no pending row exists and when the query fails, so a zero TaskId is how
        /// "nothing loaded" comes back. On failure, the other fields may already hold values read
        /// from the row.
        /// </summary>
        public static Task GetNewTask()
        {
            // These defaults are what the caller receives when no row is read: port 37777, empty
            // strings, and the current local time in every date field.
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
                Status = 0,//Pendiente
                Result = 0,
                ResultDate = DateTime.Now,
                ResultMessage = ""
            };

            // There is no ORDER BY, so when several tasks are pending, the database decides which
            // one "First 1" returns.
            string sql = "Select First 1 * From Tasks Where Status = 0;";

            string sqlConnectionString = Db.StringConnection();

            try
            {

                using FbConnection conexionSql = new FbConnection(sqlConnectionString);
                FbCommand comandoSql = new FbCommand(sql, conexionSql);

                conexionSql.Open();

                using (FbDataReader datosSql = comandoSql.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // SingleRow asks for at most one row, so this loop runs zero or one times.
                    // With zero rows, the defaults above are kept.
                    while (datosSql.Read())
                    {
                        // GetString and GetInt32 throw on a NULL column, and that exception lands
                        // in the catch below. That is the failure case for a row with NULLs in any
                        // of these columns.
                        t.TaskId = datosSql.GetInt32(datosSql.GetOrdinal("TaskId"));
                        t.TaskDate = datosSql.GetDateTime(datosSql.GetOrdinal("TaskDate"));
                        t.Estacion = datosSql.GetInt32(datosSql.GetOrdinal("Estacion"));
                        t.Serial = datosSql.GetString(datosSql.GetOrdinal("Serial"));
                        t.IP = datosSql.GetString(datosSql.GetOrdinal("IP"));
                        t.Port = datosSql.GetInt32(datosSql.GetOrdinal("Port"));
                        t.UserName = datosSql.GetString(datosSql.GetOrdinal("UserName"));
                        t.Password = datosSql.GetString(datosSql.GetOrdinal("Password"));
                        t.DateIni = datosSql.GetDateTime(datosSql.GetOrdinal("DateIni"));
                        t.DateEnd = datosSql.GetDateTime(datosSql.GetOrdinal("DateEnd"));
                        t.IdIni = datosSql.GetInt32(datosSql.GetOrdinal("IdIni"));
                        t.IdEnd = datosSql.GetInt32(datosSql.GetOrdinal("IdEnd"));
                        t.Type = datosSql.GetInt32(datosSql.GetOrdinal("Type"));
                        t.Status = datosSql.GetInt32(datosSql.GetOrdinal("Status"));
                        t.Result = datosSql.GetInt32(datosSql.GetOrdinal("Result"));
                        t.ResultDate = datosSql.GetDateTime(datosSql.GetOrdinal("ResultDate"));
                        t.ResultMessage = datosSql.GetString(datosSql.GetOrdinal("ResultMessage"));
                    }
                }
                conexionSql.Close();

                return t;

            } catch (Exception Ex)
            {
                // The method does not rethrow. The logged message is the only trace of the
                // failure, and the caller still gets a Task object.
                Log.AddLog("GetNewTask:\t" + Ex.Message);
                t.TaskId = 0;
            }

            return t;
        }

        /// <summary>
        /// Records the outcome of a task by setting Status, Result and ResultMessage. ResultDate is
        /// stamped by the database itself with current_timestamp, not by this machine's clock. True
        /// means only that the statement ran without an exception. The affected-row count is not
        /// checked, so a TaskId with no matching row also returns true.
        /// </summary>
        public static bool UpdateTask(int TaskId, int Status, int Result, string ResultMessage)
        {
            string sql = "Update Tasks Set Status = @Status, Result = @Result, ResultDate = current_timestamp, ResultMessage = @ResultMessage Where TaskId = @TaskId;";

            string sqlConnectionString = Db.StringConnection();

            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;

                comandoSql.Parameters.AddWithValue("@Status", Status);
                comandoSql.Parameters.AddWithValue("@Result", Result);
                comandoSql.Parameters.AddWithValue("@ResultMessage", ResultMessage);
                comandoSql.Parameters.AddWithValue("@TaskId", TaskId);

                // Assigning the new connection inside the using statement disposes that connection
                // when the block ends, including when ExecuteNonQuery throws.
                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            } catch (Exception Ex)
            {
                Log.AddLog("UpdateTask:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the station number of a device by its serial. It returns 0 both when no
        /// Terminales row has that serial and when the query fails.
        /// </summary>
        public static int GetEstacion(string serial)
        {
            string sql = "Select First 1 Estacion From Terminales Where Serial = @Serial;";

            int estacion = 0;

            string sqlConnectionString = Db.StringConnection();

            try
            {

                using FbConnection conexionSql = new FbConnection(sqlConnectionString);
                FbCommand comandoSql = new FbCommand(sql, conexionSql);
                comandoSql.Parameters.AddWithValue("@Serial", serial);

                conexionSql.Open();

                using (FbDataReader datosSql = comandoSql.ExecuteReader(CommandBehavior.SingleRow))
                {
                    while (datosSql.Read())
                    {
                        // Reading through ToString and int.Parse accepts any numeric column type.
                        // A NULL Estacion becomes an empty string, int.Parse throws, and the
                        // method falls through to return 0.
                        estacion = int.Parse(datosSql["Estacion"].ToString());
                    }
                }
                conexionSql.Close();

                return estacion;

            } catch (Exception Ex)
            {
                Log.AddLog("GetEstacion:\t" + Ex.Message);
            }

            return estacion;
        }

        
        /// <summary>
        /// Loads one Terminales row by station number. When no row matches or the query fails, it
        /// returns a Station that carries the requested number, empty strings and port 37777.
        /// </summary>
        public static Station GetStation(int estacion)
        {
            Station s = new Station
            {
                Estacion = estacion,
                Serial = "",
                IP = "",
                Port = 37777,
                UserName = "",
                Password = ""
            };
            
            // The row's own values overwrite every default below. Estacion and Port are parsed
            // from text, the same way as in GetEstacion.
            string sql = "Select  First 1 * From Terminales Where Estacion = @Estacion;";

            string sqlConnectionString = Db.StringConnection();

            try
            {

                using FbConnection conexionSql = new FbConnection(sqlConnectionString);
                FbCommand comandoSql = new FbCommand(sql, conexionSql);
                comandoSql.Parameters.AddWithValue("@Estacion", estacion);

                conexionSql.Open();

                using (FbDataReader datosSql = comandoSql.ExecuteReader(CommandBehavior.SingleRow))
                {
                    while (datosSql.Read())
                    {
                        s.Estacion = int.Parse(datosSql["Estacion"].ToString());
                        s.Serial = datosSql.GetString(datosSql.GetOrdinal("Serial"));
                        s.IP = datosSql.GetString(datosSql.GetOrdinal("IP"));
                        s.Port = int.Parse(datosSql["Port"].ToString());
                        s.UserName = datosSql.GetString(datosSql.GetOrdinal("UserName"));
                        s.Password = datosSql.GetString(datosSql.GetOrdinal("Password"));
                    }
                }
                conexionSql.Close();

                return s;

            } catch (Exception Ex)
            {
                Log.AddLog("GetStation:\t" + Ex.Message);
            }
            return s;
        }


        /// <summary>
        /// Counts Terminales rows with the given serial. Any count above zero gives true.
        /// </summary>
        public static bool ExistsSerial(string Serial)
        {
            string sql = "Select Count(*) as Existe From Terminales Where Serial = @Serial;";

            int exists = 0;

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);
                    comandoSql.Parameters.AddWithValue("@Serial", Serial);

                    conexionSql.Open();

                    exists = Convert.ToInt32(comandoSql.ExecuteScalar());

                    conexionSql.Close();
                }
            } catch (Exception Ex)
            {
                Log.AddLog("ExistsSerial:\t" + Ex.Message);
                // A failed query returns true, the same answer as "serial exists". A caller
                // therefore cannot tell a database error from a real match.
                return true;
            }
            if (exists == 0) return false;
            return true;
        }

        /// <summary>
        /// Returns the next station number, one above the highest stored. For example, with
        /// stations 1, 2 and 5 stored, Max is 5 and the result is 6. With an empty table, COALESCE
        /// turns the NULL maximum into 0, so the result is 1.
        /// </summary>
        public static int MaxEstacion()
        {
            string sql = "Select COALESCE(Max(Estacion),0) as MaxEstacion From Terminales;";

            int max = 0;

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);

                    conexionSql.Open();

                    max = (int)comandoSql.ExecuteScalar();
                    conexionSql.Close();
                }
            } catch (Exception Ex)
            {
                Log.AddLog("MaxEstacion:\t" + Ex.Message);
                // On failure the result is 0, which no successful call can return, because the
                // success path always adds 1 to a value that is at least 0.
                return 0;
            }
            return max + 1;
        }

        /// <summary>
        /// Adds a device row built from a task's connection data and gives it the next station
        /// number. It returns false when the insert throws.
        /// </summary>
        public static bool InsertDevice(Task t, string Info)
        {
            // The number is read on a separate connection before the insert runs. If MaxEstacion
            // fails, the 0 it returns is what gets inserted as Estacion.
            int estacion = Data.MaxEstacion();

            string sql = @"Insert Into Terminales (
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

            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@Estacion", estacion);
                comandoSql.Parameters.AddWithValue("@Serial", t.Serial);
                comandoSql.Parameters.AddWithValue("@Modelo", "");
                comandoSql.Parameters.AddWithValue("@IP", t.IP);
                comandoSql.Parameters.AddWithValue("@Port", t.Port);
                comandoSql.Parameters.AddWithValue("@Descripcion", "Terminal en: " + t.IP);
                comandoSql.Parameters.AddWithValue("@Host", "");
                comandoSql.Parameters.AddWithValue("@UserName", t.UserName);
                comandoSql.Parameters.AddWithValue("@Password", t.Password);
                comandoSql.Parameters.AddWithValue("@Info", Info);

                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("InsertDevice:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites a device row located by Serial with the task's current IP, port and login, and
        /// with the given Info. Estacion, Descripcion and Host are left as they are. Modelo is
        /// reset to an empty string on every call. As in UpdateTask, a serial with no row still
        /// returns true.
        /// </summary>
        public static bool UpdateDevice(Task t, string Info)
        {
            string sql = @"Update Terminales Set
                    Modelo = @Modelo,
                    IP = @IP,
                    Port = @Port,
                    UserName = @UserName,
                    Password = @Password,
                    Info = @Info
                Where Serial = @Serial;";

            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@Modelo", "");
                comandoSql.Parameters.AddWithValue("@IP", t.IP);
                comandoSql.Parameters.AddWithValue("@Port", t.Port);
                comandoSql.Parameters.AddWithValue("@UserName", t.UserName);
                comandoSql.Parameters.AddWithValue("@Password", t.Password);
                comandoSql.Parameters.AddWithValue("@Info", Info);
                comandoSql.Parameters.AddWithValue("@Serial", t.Serial);

                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("UpdateDevice:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores one access record. The IP and Serial come from the task, not from the record, so
        /// every record saved for a task is tagged with that task's device.
        /// </summary>
        public static bool InsertRecord(Task t, Record r)
        { 
            // Gen_ID(NumRecord, 1) is Firebird's generator increment. It advances the generator
            // named NumRecord by one and uses the new value as the record number, so no number is
            // computed on the client.
            string sql = @"Insert Into Records (NumRecord,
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
            
            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@UserID",r.UserID);
                comandoSql.Parameters.AddWithValue("@AttDate",r.AttDate);
                comandoSql.Parameters.AddWithValue("@Door",r.Door);
                comandoSql.Parameters.AddWithValue("@VerifyMethod",r.VerifyMethod);
                comandoSql.Parameters.AddWithValue("@Temperature",r.Temperature);
                comandoSql.Parameters.AddWithValue("@IP", t.IP);
                comandoSql.Parameters.AddWithValue("@Serial", t.Serial);

                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("InsertRecord:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts UsuariosTerminal rows with this ID. As in ExistsSerial, any exception returns
        /// true, the same value as a found user.
        /// </summary>
        public static bool ExistsUser(int UserID)
        {
            string sql = "Select Count(*) as Existe From UsuariosTerminal Where ID = @UserID;";

            int exists = 0;

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);
                    comandoSql.Parameters.AddWithValue("@UserID", UserID);

                    conexionSql.Open();

                    exists = Convert.ToInt32(comandoSql.ExecuteScalar());

                    conexionSql.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("ExistsUser:\t" + Ex.Message);
                return true;
            }
            if (exists == 0) return false;
            return true;
        }

        /// <summary>
        /// Inserts a device user. The photo columns are included only when tmp/&lt;FileFace&gt;
        /// exists at the start of the call, so the same method produces two shapes of the insert
        /// statement.
        /// </summary>
        public static bool InsertUser(User u)
        {
            // The path is relative to the process's working directory. This is the folder where
            // GetAllUsers saves faces, as "<ID>.jpg".
            bool exists_file = File.Exists("tmp/" + u.FileFace);
            string sql = @"Insert Into UsuariosTerminal (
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
            // The column list and the values list are extended under the same flag. This keeps the
            // two extra columns paired with their two extra parameters, so both lists always have
            // the same number of entries.
            if (exists_file)
            {
                sql += ",Foto1, Face";
            }
            
            // This closing parenthesis ends the column list, and the statement is finished with
            // ");" after the optional photo parameters.
            sql += @") Values(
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
            if (exists_file)
            {
                sql += ",@Foto1, @Face";
            }
            sql += ");";
            
            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@UserID", u.UserID);
                // UltimaActualizacion is taken from this machine's clock at insert time, not from
                // the User object. GetAllUsers relies on this column being non-NULL to treat a row
                // as a real user.
                comandoSql.Parameters.AddWithValue("@UltimaActualizacion", DateTime.Now);
                comandoSql.Parameters.AddWithValue("@Name", u.Name);
                comandoSql.Parameters.AddWithValue("@UserType", u.UserType);
                comandoSql.Parameters.AddWithValue("@UserStatus", u.UserStatus);
                comandoSql.Parameters.AddWithValue("@UserTime", u.UserTime);
                comandoSql.Parameters.AddWithValue("@Psw", u.Psw);
                comandoSql.Parameters.AddWithValue("@DoorNum", u.DoorNum);
                comandoSql.Parameters.AddWithValue("@TimeSectionNum", u.TimeSectionNum);
                comandoSql.Parameters.AddWithValue("@SpecialDaysScheduleNum", u.SpecialDaysScheduleNum);
                comandoSql.Parameters.AddWithValue("@ValidBeginTime", u.ValidBeginTime);
                comandoSql.Parameters.AddWithValue("@ValidEndTime", u.ValidEndTime);
                comandoSql.Parameters.AddWithValue("@Authority", u.Authority);
                comandoSql.Parameters.AddWithValue("@Department", u.Department);
                comandoSql.Parameters.AddWithValue("@UserTimeSectionsNum", u.UserTimeSectionsNum);
                comandoSql.Parameters.AddWithValue("@StartTimeInPeriodOfValidity", u.StartTimeInPeriodOfValidity);
                comandoSql.Parameters.AddWithValue("@AuthOverdueTime", u.AuthOverdueTime);
                comandoSql.Parameters.AddWithValue("@HolidayGroupIndex", u.HolidayGroupIndex);
                comandoSql.Parameters.AddWithValue("@UpdateTime", u.UpdateTime);
                if (exists_file)
                {
                    // If the file disappears after the File.Exists check, or is not a readable
                    // image, FromFile throws and the whole insert is reported as false.
                    using (Image ima = Image.FromFile("tmp/" + u.FileFace))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Saving with RawFormat re-encodes the image in the format it was loaded
                        // from. The resulting bytes are stored twice, once in Foto1 and once in
                        // Face.
                        ima.Save(ms, ima.RawFormat);
                        comandoSql.Parameters.AddWithValue("@Foto1", ms.ToArray());
                        comandoSql.Parameters.AddWithValue("@Face", ms.ToArray());
                    }
                }
                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("InsertUser:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates a device user located by ID with every field of the User. Face is replaced only
        /// when tmp/&lt;FileFace&gt; exists, and Foto1 is never changed here. As elsewhere, a
        /// missing ID still returns true.
        /// </summary>
        public static bool UpdateUser(User u)
        {
            bool exists_file = File.Exists("tmp/" + u.FileFace);
            string sql = @"Update UsuariosTerminal Set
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
            // The Face assignment is appended before the WHERE clause, so the optional SET item
            // must stay ahead of the " Where" text added next.
            if (exists_file)
            {
                sql += ", Face = @Face";
            }
            sql += " Where ID = @UserID;";

            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@UserID", u.UserID);
                comandoSql.Parameters.AddWithValue("@UltimaActualizacion", DateTime.Now);
                comandoSql.Parameters.AddWithValue("@Name", u.Name);
                comandoSql.Parameters.AddWithValue("@UserType", u.UserType);
                comandoSql.Parameters.AddWithValue("@UserStatus", u.UserStatus);
                comandoSql.Parameters.AddWithValue("@UserTime", u.UserTime);
                comandoSql.Parameters.AddWithValue("@Psw", u.Psw);
                comandoSql.Parameters.AddWithValue("@DoorNum", u.DoorNum);
                comandoSql.Parameters.AddWithValue("@TimeSectionNum", u.TimeSectionNum);
                comandoSql.Parameters.AddWithValue("@SpecialDaysScheduleNum", u.SpecialDaysScheduleNum);
                comandoSql.Parameters.AddWithValue("@ValidBeginTime", u.ValidBeginTime);
                comandoSql.Parameters.AddWithValue("@ValidEndTime", u.ValidEndTime);
                comandoSql.Parameters.AddWithValue("@Authority", u.Authority);
                comandoSql.Parameters.AddWithValue("@Department", u.Department);
                comandoSql.Parameters.AddWithValue("@UserTimeSectionsNum", u.UserTimeSectionsNum);
                comandoSql.Parameters.AddWithValue("@StartTimeInPeriodOfValidity", u.StartTimeInPeriodOfValidity);
                comandoSql.Parameters.AddWithValue("@AuthOverdueTime", u.AuthOverdueTime);
                comandoSql.Parameters.AddWithValue("@HolidayGroupIndex", u.HolidayGroupIndex);
                comandoSql.Parameters.AddWithValue("@UpdateTime", u.UpdateTime);
                if (exists_file)
                {
                    // This has the same image handling as InsertUser. The image is re-encoded in
                    // its own format, and any read failure makes the method return false.
                    using (Image ima = Image.FromFile("tmp/" + u.FileFace))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ima.Save(ms, ima.RawFormat);
                        comandoSql.Parameters.AddWithValue("@Face", ms.ToArray());
                    }
                }
                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("UpdateUser:\t" + Ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Counts Empleados rows with this ClaveEmpleado. As in the other Exists methods, an
        /// exception returns true.
        /// </summary>
        public static bool ExistsEmpleado(int ClaveEmpleado)
        {
            string sql = "Select Count(*) as Existe From Empleados Where ClaveEmpleado = @ClaveEmpleado;";

            int exists = 0;

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);
                    comandoSql.Parameters.AddWithValue("@ClaveEmpleado", ClaveEmpleado);

                    conexionSql.Open();

                    exists = Convert.ToInt32(comandoSql.ExecuteScalar());

                    conexionSql.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("ExistsEmpleado:\t" + Ex.Message);
                return true;
            }
            if (exists == 0) return false;
            return true;
        }
        /// <summary>
        /// Creates an employee row from a device user. Only the key, the name and the hire date
        /// vary. Every other column gets the fixed literal written in the VALUES list, including
        /// Status 0.
        /// </summary>
        public static bool InsertEmpleado(User u)
        {
            string sql = @"Insert Into Empleados ( 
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

            string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                // The device user's ID becomes the employee key, so employee and device user share
                // the same number.
                comandoSql.Parameters.AddWithValue("@ClaveEmpleado", u.UserID);
                comandoSql.Parameters.AddWithValue("@Nombre", u.Name);
                // The hire date is set one year before the current local time.
                comandoSql.Parameters.AddWithValue("@FechaDeContratacion", DateTime.Now.AddYears(-1));
                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                // The log label here reads "InsertEmpleados", while the method is named
                // InsertEmpleado, so searches of the log need that spelling.
                Log.AddLog("InsertEmpleados:\t" + Ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the users linked to one task, in ID order. As a side effect, it writes each
        /// user's stored face image to tmp/&lt;ID&gt;.jpg. If the outer query fails, the users read
        /// before the failure are still returned.
        /// </summary>
        public static List<User> GetAllUsers(int TaskID)
        {
            List<User> usuarios_list = new List<User>();
            // The left outer join keeps task IDs that have no UsuariosTerminal row. Those rows
            // come back with NULL user columns and are skipped inside the loop.
            string sql = "Select * From UserTasks UTK Left Outer Join UsuariosTerminal UT ON (UTK.ID = UT.ID) Where UTK.TaskID= @TaskID Order By UTK.ID;";

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);
                    comandoSql.Parameters.Add("@TaskID", TaskID);

                    conexionSql.Open();

                    using (FbDataReader datosSql = comandoSql.ExecuteReader())
                    {
                        while (datosSql.Read())
                        {
                            // An ID of the task with no UsuariosTerminal row (the left outer join
                            // gives NULL columns) has no user to read and is passed over.
                            if (datosSql.IsDBNull(datosSql.GetOrdinal("UltimaActualizacion")))
                            {
                                continue;
                            }
                            // FileFace is set to "<ID>.jpg". For example, ID 42 gives "42.jpg",
                            // which matches the tmp/42.jpg file written just below and later read
                            // by InsertUser and UpdateUser.
                            usuarios_list.Add(new User
                            {
                                UserID = datosSql.GetInt32(datosSql.GetOrdinal("ID")),
                                UltimaActualizacion = datosSql.GetDateTime(datosSql.GetOrdinal("UltimaActualizacion")),
                                Name = datosSql.GetString(datosSql.GetOrdinal("Name")),
                                UserType = datosSql.GetInt32(datosSql.GetOrdinal("UserType")),
                                UserStatus = datosSql.GetInt32(datosSql.GetOrdinal("UserStatus")),
                                UserTime = datosSql.GetInt32(datosSql.GetOrdinal("UserTime")),
                                Psw = datosSql.GetString(datosSql.GetOrdinal("Psw")),
                                DoorNum = datosSql.GetInt32(datosSql.GetOrdinal("DoorNum")),
                                TimeSectionNum = datosSql.GetInt32(datosSql.GetOrdinal("TimeSectionNum")),
                                SpecialDaysScheduleNum = datosSql.GetInt32(datosSql.GetOrdinal("SpecialDaysScheduleNum")),
                                ValidBeginTime = datosSql.GetDateTime(datosSql.GetOrdinal("ValidBeginTime")),
                                ValidEndTime = datosSql.GetDateTime(datosSql.GetOrdinal("ValidEndTime")),
                                Authority = datosSql.GetInt32(datosSql.GetOrdinal("Authority")),
                                Department = datosSql.GetString(datosSql.GetOrdinal("Department")),
                                UserTimeSectionsNum = datosSql.GetInt32(datosSql.GetOrdinal("UserTimeSectionsNum")),
                                StartTimeInPeriodOfValidity = datosSql.GetDateTime(datosSql.GetOrdinal("StartTimeInPeriodOfValidity")),
                                AuthOverdueTime = datosSql.GetInt32(datosSql.GetOrdinal("AuthOverdueTime")),
                                HolidayGroupIndex = datosSql.GetInt32(datosSql.GetOrdinal("HolidayGroupIndex")),
                                UpdateTime = datosSql.GetDateTime(datosSql.GetOrdinal("UpdateTime")),
                                FileFace = datosSql.GetInt32(datosSql.GetOrdinal("ID")) + ".jpg",
                            });
                            // The user has already been added by this point, so a failure in the
                            // face-saving step below loses only the image file, not the user.
                            String id = datosSql.GetInt32(datosSql.GetOrdinal("ID")).ToString();
                            string temporal = "tmp/" + id + ".jpg";
                            try
                            {
                                // A NULL Face column comes back as DBNull rather than null. The
                                // cast then throws and is logged by the inner catch, so the null
                                // test below does not cover that case.
                                byte[] _bytes = (byte[])datosSql["Face"];
                                if (_bytes != null)
                                {
                                    using (MemoryStream ms = new MemoryStream(_bytes))
                                    using (Image foto = Image.FromStream(ms))
                                    {
                                        // Decoding the bytes and saving them to a file replaces
                                        // any earlier file of the same name for this ID.
                                        foto.Save(temporal);
                                    }
                                }
                            } catch (Exception Ex)
                            {
                                // This inner catch keeps the reader loop going, so one bad or
                                // missing image does not stop the remaining users from being read.
                                Log.AddLog("GetAllUsers|No se pudo recuperar el rostro del usuario " + id + " | " + Ex.Message);
                            }
                        }
                    }
                    conexionSql.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("GetAllUsers:\t" + Ex.Message);
            }

            return usuarios_list;
        }
        /// <summary>
        /// Returns the name stored for a device user ID, or an empty string when no row matches or
        /// the query fails.
        /// </summary>
        public static string GetUser(int UserID)
        {
            string Name = "";

            string sql = "Select  First 1 Name From UsuariosTerminal Where ID = @UserID;";

            string sqlConnectionString = Db.StringConnection();

            try
            {

                using FbConnection conexionSql = new FbConnection(sqlConnectionString);
                FbCommand comandoSql = new FbCommand(sql, conexionSql);
                comandoSql.Parameters.AddWithValue("@UserID", UserID);

                conexionSql.Open();

                using (FbDataReader datosSql = comandoSql.ExecuteReader(CommandBehavior.SingleRow))
                {
                    while (datosSql.Read())
                    {
                        Name = datosSql.GetString(datosSql.GetOrdinal("Name"));
                    }
                }
                conexionSql.Close();

                return Name;

            }
            catch (Exception Ex)
            {
                Log.AddLog("GetUser:\t" + Ex.Message);
            }

            return Name;
        }

        public static List<string> GetAllDevices()
        {
            List<string> devices = new List<string>();
            string sql = "Select * From Terminales Order By Estacion;";

            string sqlConnectionString = Db.StringConnection();

            try
            {
                using (FbConnection conexionSql = new FbConnection(sqlConnectionString))
                {
                    FbCommand comandoSql = new FbCommand(sql, conexionSql);

                    conexionSql.Open();

                    using (FbDataReader datosSql = comandoSql.ExecuteReader())
                    {
                        while (datosSql.Read())
                        {
                            devices.Add(datosSql.GetString(datosSql.GetOrdinal("Estacion")) +
                                " | " + datosSql.GetString(datosSql.GetOrdinal("Descripcion")) +
                                " en " + datosSql.GetString(datosSql.GetOrdinal("IP")) + 
                                " Serial: " + datosSql.GetString(datosSql.GetOrdinal("Serial")));
                        }
                    }
                    conexionSql.Close();
                }
            }
            catch (Exception Ex)
            {
                // On failure, the lines built before the error are returned. The list is empty
                // only if nothing had been read yet.
                Log.AddLog("GetAllDevices:\t" + Ex.Message);
            }

            return devices;
        }
        /// <summary>
        /// Stores an image file as a new Fotos row for a user and a serial. The path is used
        /// exactly as given, without the tmp/ prefix that the user methods add.
        /// </summary>
        public static bool SavePhoto(int UserID, string Serial, string file)
        {
             // A missing file returns false immediately, without a log entry. This is the only
             // false result here that does not come from the catch.
             if (!File.Exists(file))
                return false;
             // NumFoto comes from the Firebird generator of that name, incremented by one for each
             // call, in the same way as NumRecord in InsertRecord.
             string sql = @"Insert Into Fotos(NumFoto, ID, Serial, Foto) Values ( 
                    Gen_ID(NumFoto, 1), @UserID, @Serial, @Foto);";
             
             string sqlConnectionString = Db.StringConnection();
            try
            {
                FbCommand comandoSql = new FbCommand(sql);
                comandoSql.CommandType = CommandType.Text;
                comandoSql.Parameters.AddWithValue("@UserID", UserID);
                comandoSql.Parameters.AddWithValue("@Serial", Serial);
                using (Image ima = Image.FromFile(file))
                using (MemoryStream ms = new MemoryStream())
                {
                    // As in InsertUser, the image is re-encoded in its original format before
                    // being bound as the blob parameter, and any decode failure returns false.
                    ima.Save(ms, ima.RawFormat);
                    comandoSql.Parameters.AddWithValue("@Foto", ms.ToArray());
                }
                using (comandoSql.Connection = new FbConnection(sqlConnectionString))
                {
                    comandoSql.Connection.Open();
                    comandoSql.ExecuteNonQuery();
                    comandoSql.Connection.Close();
                }
            }
            catch (Exception Ex)
            {
                Log.AddLog("SavePhoto:\t" + Ex.Message);
                return false;
            }
            return true;
        }
    }
}
