/*
 * Drives FormMonitor over a registered terminal file by calling its handlers directly. One test
 * checks the terminal list. The other connects, records, appends a record to the file and waits
 * until that record shows up as a list line, a Records row and a Fotos row.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MonitorAccesoMelnonex;
using NetSDKCS;
using ServidorAccesoMelnonex;
using Xunit;

namespace AccesoMelnonex.Tests
{
    /// <summary>The monitor's window, created under Xvfb and driven through its own handlers.</summary>
    public class MonitorTests : DatabaseTest
    {
        [Fact]
        public void TheListShowsTheRegisteredTerminals()
        {
            Register(NewTerminal());
            // The first registered terminal is station 1, and the item starts with that number.
            using (FormMonitor form = new FormMonitor())
                Assert.Equal(new object[] { "1 | Terminal en: 127.0.0.1 en 127.0.0.1 Serial: " + Serial }, form.lstTerminales.Items.Cast<object>());
        }

        [Fact]
        public void AfterConectarANewRecordBecomesARecordAPhotoAndALine()
        {
            TerminalFile terminal = NewTerminal();
            terminal.Users.Add(NewUser("7", "Ana Lopez", Jpeg()));
            Register(terminal);
            // Task 3 reads the terminal's users into the database before the monitor connects.
            AddTask(3, 3);
            Run(3);

            FormMonitor form = new FormMonitor();
            form.Show();
            form.lstTerminales.SelectedIndex = 0;
            form.Conectar(null, EventArgs.Empty);
            form.Grabar(null, EventArgs.Empty);
            // Grabar names its recording after station 1 under Save; the stub writes the file
            // empty, so only its presence is checked.
            Assert.Single(Directory.GetFiles("Save", "1_*.dav"));
            terminal = TerminalFile.Load(TerminalPath);
            // The record is appended after Conectar because the stub's subscription only delivers
            // records added after it began.
            terminal.Records.Add(new TerminalRecord { UserID = "7", Time = new DateTime(2026, 12, 14, 9, 30, 0), Door = 1, Method = 1 });
            terminal.Save(TerminalPath);

            Stopwatch waited = Stopwatch.StartNew();
            // Application.DoEvents keeps the window's messages flowing while the test polls for up
            // to 10 seconds.
            while (form.lstEventos.Items.Count == 0 && waited.Elapsed.TotalSeconds < 10)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            form.Close();
            // Closed, there is no live view left to record.
            Assert.False(Function.SaveReadData("Save/cerrado.dav"));

            Assert.Equal(new object[] { new DateTime(2026, 12, 14, 9, 30, 0).ToString("dd/MM/yyyy HH:mm:ss") + " | 7 | Ana Lopez" }, form.lstEventos.Items.Cast<object>());
            Assert.Equal(new object[] { 7, new DateTime(2026, 12, 14, 9, 30, 0), "127.0.0.1", Serial }, Rows("select UserID, AttDate, IP, Serial from Records").Single());
            object[] foto = Rows("select ID, Serial, Foto from Fotos").Single();
            Assert.Equal(new object[] { 7, Serial }, foto.Take(2));
            Assert.NotEmpty((byte[])foto[2]);
        }
    }
}
