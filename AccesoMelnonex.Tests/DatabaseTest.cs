using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using NetSDKCS;
using ServidorAccesoMelnonex;
using Xunit;

namespace AccesoMelnonex.Tests
{
    /// <summary>
    /// The file that Db reads: AppContext.BaseDirectory + "AccesoDH.ini". Under Mono, xunit's
    /// AppDomain gives a base directory without its trailing separator, so the shipped ini (built
    /// beside the tests) is put back at exactly that path.
    /// </summary>
    public static class Ini
    {
        public static readonly string Path = AppContext.BaseDirectory + "AccesoDH.ini";
        public static readonly string Shipped = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "AccesoDH.ini"));

        public static void PutBack()
        {
            File.WriteAllText(Path, Shipped);
        }
    }

    /// <summary>
    /// Each test starts in a new working folder (tmp/ and terminales/ live there) with empty tables,
    /// and talks to one terminal file at 127.0.0.1:37777.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected const string Serial = "SN-T1";
        protected static readonly string TerminalPath = TerminalFile.PathOf("127.0.0.1", 37777);

        protected DatabaseTest()
        {
            Ini.PutBack();
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "acceso-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(System.IO.Path.Combine(folder, "tmp"));
            Directory.SetCurrentDirectory(folder);
            foreach (string table in new[] { "Tasks", "Terminales", "Records", "UsuariosTerminal", "Empleados", "UserTasks", "Fotos" })
                Execute("delete from " + table);
        }

        protected static void Execute(string sql, params object[] values)
        {
            Rows(sql, values);
        }

        /// <summary>Runs sql with its values as @p0, @p1, ...; the rows it reads.</summary>
        protected static List<object[]> Rows(string sql, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            using (FbConnection con = new FbConnection(Db.StringConnection()))
            {
                con.Open();
                FbCommand cmd = new FbCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                using (FbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        object[] row = new object[dr.FieldCount];
                        dr.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        protected static void AddTask(int taskId, int type, string password = "admin123", int idIni = 0, int idEnd = 0)
        {
            Execute("insert into Tasks (TaskId, Serial, IP, Port, UserName, Password, Type, IdIni, IdEnd, DateIni, DateEnd) values (@p0, @p1, '127.0.0.1', 37777, 'admin', @p2, @p3, @p4, @p5, @p6, @p7)",
                taskId, Serial, password, type, idIni, idEnd, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31, 23, 59, 59));
        }

        /// <summary>
        /// Runs one pass of the server's loop and answers the task's Status, Result and ResultMessage;
        /// a pass that hasn't ended within 30 seconds fails.
        /// </summary>
        protected static object[] Run(int taskId)
        {
            bool ran = false;
            Thread pass = new Thread(() => ran = Program.RunNextTask()) { IsBackground = true };
            pass.Start();
            Assert.True(pass.Join(TimeSpan.FromSeconds(30)) && ran);
            return Rows("select Status, Result, ResultMessage from Tasks where TaskId = @p0", taskId)[0];
        }

        protected static TerminalFile NewTerminal(bool face = true, bool fingerPrint = true)
        {
            return new TerminalFile { Serial = Serial, UserName = "admin", Password = "admin123", Face = face, FingerPrint = fingerPrint };
        }

        protected static TerminalUser NewUser(string id, string name, byte[] photo, params byte[][] fingerprints)
        {
            return new TerminalUser { UserID = id, Name = name, Password = "1234", Photo = photo, Fingerprints = new List<byte[]>(fingerprints), ValidBegin = new DateTime(2026, 1, 1), ValidEnd = new DateTime(2030, 1, 1) };
        }

        /// <summary>Saves the terminal's file and registers it with a type 1 task, as the server does.</summary>
        protected static void Register(TerminalFile terminal)
        {
            terminal.Save(TerminalPath);
            AddTask(100, 1);
            Assert.Equal(0, Run(100)[1]);
        }

        protected static byte[] Jpeg()
        {
            using (Bitmap b = new Bitmap(16, 16))
            using (MemoryStream ms = new MemoryStream())
            {
                b.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        protected static byte[] Template(byte seed)
        {
            byte[] t = new byte[64];
            for (int i = 0; i < t.Length; i++)
                t[i] = (byte)(seed + i);
            return t;
        }
    }
}
