/*
 * Runs each server job through one pass of Program.RunNextTask against a terminal file, then
 * checks the Firebird tables or the file itself. Jobs that talk to a terminal first save it and
 * register it with task 100. They then add their own task and read back its Status, Result and
 * ResultMessage. Two tests close a task without any user work: one uses a password the terminal
 * refuses, the other a type the server doesn't know.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using NetSDKCS;
using ServidorAccesoMelnonex;
using Xunit;

namespace AccesoMelnonex.Tests
{
    /// <summary>The task server's jobs, one pass of its loop at a time, on Firebird and a terminal file.</summary>
    public class ServerTests : DatabaseTest
    {
        [Fact]
        public void RegisterStoresTheTerminalAndASecondRunUpdatesItInPlace()
        {
            NewTerminal().Save(TerminalPath);
            AddTask(1, 1);
            // Status 2 closes the task and Result 0 marks success; the message for a registration
            // is Ok.
            Assert.Equal(new object[] { 2, 0, "Ok" }, Run(1));
            object[] row = Rows("select Estacion, Serial, Info from Terminales").Single();
            Assert.Equal(Serial, row[1]);
            // Info is the capability text built at registration; with both flags on, fingerprints
            // read as Support and face authentication as True.
            Assert.Contains("SupportFingerPrint:Support", (string)row[2]);
            Assert.Contains("IsSupportFaceAuth:True", (string)row[2]);

            // Registering the same serial again with a changed password leaves a single Terminales
            // row, which keeps Estacion 1 and takes the new password.
            TerminalFile terminal = TerminalFile.Load(TerminalPath);
            terminal.Password = "nueva";
            terminal.Save(TerminalPath);
            AddTask(2, 1, "nueva");
            Assert.Equal(0, Run(2)[1]);
            Assert.Equal(new object[] { 1, "nueva" }, Rows("select Estacion, Password from Terminales").Single());
        }

        [Fact]
        public void RecordsBetweenTheDatesAreStoredAndNonNumericUsersLeftOut()
        {
            TerminalFile terminal = NewTerminal();
            terminal.Records.Add(new TerminalRecord { UserID = "7", Time = new DateTime(2026, 12, 10, 8, 0, 0), Door = 1, Method = 1 });
            terminal.Records.Add(new TerminalRecord { UserID = "X9", Time = new DateTime(2026, 12, 11, 9, 0, 0), Door = 1 });
            terminal.Records.Add(new TerminalRecord { UserID = "8", Time = new DateTime(2026, 11, 30, 9, 0, 0), Door = 1 });
            Register(terminal);

            // The task's window runs from 1 December to 31 December 23:59:59, so user 8's record
            // of 30 November is never returned.
            AddTask(2, 2);
            object[] result = Run(2);
            Assert.Equal(0, result[1]);
            // The message counts the 2 records read in the window, 7 and X9, while only 7 reaches
            // Records because X9 isn't a number.
            Assert.Contains("2", (string)result[2]);
            object[] record = Rows("select UserID, AttDate, Door, VerifyMethod, Serial from Records").Single();
            // AttDate is the terminal's time taken as UTC and turned into local time, so the
            // stored value differs from the file's by the local offset.
            Assert.Equal(new object[] { 7, DateTime.SpecifyKind(new DateTime(2026, 12, 10, 8, 0, 0), DateTimeKind.Utc).ToLocalTime(), 1, 1, Serial }, record);
        }

        [Fact]
        public void AllUsersAreReadWithFaceAndFingerprints()
        {
            TerminalFile terminal = NewTerminal();
            terminal.Users.Add(NewUser("7", "Ana Lopez", Jpeg(), Template(1), Template(2)));
            terminal.Users.Add(NewUser("8", "Luis Perez", null));
            Register(terminal);

            AddTask(3, 3);
            object[] result = Run(3);
            Assert.Equal(0, result[1]);
            Assert.Contains("2", (string)result[2]);
            object[] ana = Rows("select Name, Face, FP0, FP1 from UsuariosTerminal where ID = 7").Single();
            Assert.Equal("Ana Lopez", ana[0]);
            using (MemoryStream ms = new MemoryStream((byte[])ana[1]))
                Assert.Equal(16, Image.FromStream(ms).Width);
            // Each template is stored as the ASCII bytes of its Base64 text, FP0 and FP1 in the
            // order the terminal holds them.
            Assert.Equal(Encoding.ASCII.GetBytes(Convert.ToBase64String(Template(1))), ana[2]);
            Assert.Equal(Encoding.ASCII.GetBytes(Convert.ToBase64String(Template(2))), ana[3]);
            // A user with no photo gets a null Face, and the task still counts both users.
            Assert.Equal(new object[] { "Luis Perez", DBNull.Value }, Rows("select Name, Face from UsuariosTerminal where ID = 8").Single());
            // Reading users also fills Empleados, with one ClaveEmpleado per user ID.
            Assert.Equal(new object[] { 7, 8 }, Rows("select ClaveEmpleado from Empleados order by 1").Select(r => r[0]));
        }

        [Fact]
        public void WithoutFaceAndFingerprintSupportOnlyTheUserIsRead()
        {
            // With both flags off the stub reports no face and no fingerprint support, so Face and
            // FP0 stay null even though the terminal holds a photo and a template.
            TerminalFile terminal = NewTerminal(face: false, fingerPrint: false);
            terminal.Users.Add(NewUser("7", "Ana Lopez", Jpeg(), Template(1)));
            Register(terminal);

            AddTask(3, 3);
            Assert.Equal(0, Run(3)[1]);
            Assert.Equal(new object[] { "Ana Lopez", DBNull.Value, DBNull.Value }, Rows("select Name, Face, FP0 from UsuariosTerminal").Single());
        }

        [Fact]
        public void OneUserReadsOnlyIdIni()
        {
            TerminalFile terminal = NewTerminal();
            terminal.Users.Add(NewUser("7", "Ana Lopez", null));
            terminal.Users.Add(NewUser("8", "Luis Perez", null));
            Register(terminal);

            // Type 4 reads only the user whose ID is IdIni, 8 here; user 7 on the same terminal is
            // left alone.
            AddTask(4, 4, idIni: 8);
            Assert.Equal(0, Run(4)[1]);
            Assert.Equal(new object[] { 8, "Luis Perez" }, Rows("select ID, Name from UsuariosTerminal").Single());
        }

        [Fact]
        public void WriteUsersPutsTheDatabaseUsersPhotoAndTemplatesOnTheTerminal()
        {
            Register(NewTerminal());
            File.WriteAllBytes("tmp/7.jpg", Jpeg());
            File.WriteAllText("tmp/7_0.dat", Convert.ToBase64String(Template(5)));
            // FP1 and FP2 name files that were never written, and the terminal ends up with the
            // one template from 7_0.dat.
            Assert.True(Data.InsertUser(new User
            {
                UserID = 7, Name = "Ana Lopez", Psw = "1234", Department = "", TimeSectionNum = 1,
                ValidBeginTime = new DateTime(2026, 1, 1), ValidEndTime = new DateTime(2030, 1, 1),
                StartTimeInPeriodOfValidity = new DateTime(2026, 1, 1), UpdateTime = new DateTime(2026, 1, 1),
                FileFace = "7.jpg", FP0 = "7_0.dat", FP1 = "7_1.dat", FP2 = "7_2.dat"
            }));
            // The tmp files are removed before the task runs, so what reaches the terminal is what
            // InsertUser stored.
            File.Delete("tmp/7.jpg");
            File.Delete("tmp/7_0.dat");
            // 6 has no user row: it is passed over and 7 still goes.
            Execute("insert into UserTasks (TaskID, ID) values (5, 6)");
            Execute("insert into UserTasks (TaskID, ID) values (5, 7)");

            // Task 5 writes the users that UserTasks lists under TaskID 5; the message counts 1,
            // the one user written.
            AddTask(5, 5);
            object[] result = Run(5);
            Assert.Equal(0, result[1]);
            Assert.Contains("1", (string)result[2]);
            TerminalUser ana = TerminalFile.Load(TerminalPath).Find("7");
            Assert.Equal("Ana Lopez", ana.Name);
            using (MemoryStream ms = new MemoryStream(ana.Photo))
                Assert.Equal(16, Image.FromStream(ms).Width);
            Assert.Equal(Template(5), ana.Fingerprints.Single());
        }

        [Fact]
        public void DeleteUsersRemovesTheRangeFromTheTerminal()
        {
            TerminalFile terminal = NewTerminal();
            foreach (string id in new[] { "7", "8", "9", "11" })
                terminal.Users.Add(NewUser(id, "Usuario " + id, Jpeg(), Template(1)));
            Register(terminal);

            // 10 isn't on the terminal: the others of the range go, and the count says 2.
            AddTask(6, 6, idIni: 9, idEnd: 11);
            object[] result = Run(6);
            Assert.Equal(0, result[1]);
            Assert.Contains("2", (string)result[2]);
            // 9 and 11 are gone, while 7 and 8 keep their order.
            Assert.Equal(new[] { "7", "8" }, TerminalFile.Load(TerminalPath).Users.Select(u => u.UserID));
        }

        [Fact]
        public void RefusedLoginClosesTheTaskWithTheSdkReason()
        {
            Register(NewTerminal());
            AddTask(3, 3, "mala");
            object[] result = Run(3);
            // A refused login closes the task with Status 2, Result -1 and the SDK's last error as
            // the message.
            Assert.Equal(new object[] { 2, -1, NETClient.GetLastError() }, result);
            Assert.Contains("password", NETClient.GetLastError());
        }

        [Fact]
        public void UnknownTypeIsClosedAndTheQueueMovesOn()
        {
            // An unknown type needs no terminal, so nothing is registered first.
            AddTask(9, 9);
            object[] result = Run(9);
            Assert.Equal(new object[] { 2, -1 }, result.Take(2));
            Assert.Contains("9", (string)result[2]);
            // The closed task is no longer pending, so a further pass finds nothing and answers
            // false.
            Assert.False(Program.RunNextTask());
        }
    }
}
