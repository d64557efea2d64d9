/*
 * Lists the terminals from the database, logs into the one chosen, shows its live video in a black
 * panel, and records each access-control event it reports in the database and in an on-screen
 * list. Conectar has to run first, because it stores the station that Evento and Grabar use and
 * attaches the event callback. Grabar saves a recording under Save/, and Reproducir plays a chosen
 * time range into the same panel. Closing the window detaches the events and shuts the SDK down.
 */
using NetSDKCS;
using ServidorAccesoMelnonex;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MonitorAccesoMelnonex
{
    /// <summary>
    /// The monitor's window: the registered terminals, the live view and the access events of the
    /// one connected, recording and playback.
    /// </summary>
    class FormMonitor : Form
    {
        internal ListBox lstTerminales = new ListBox();
        internal ListBox lstEventos = new ListBox();
        Panel panelVideo = new Panel();
        DateTimePicker dtpDesde = new DateTimePicker();
        DateTimePicker dtpHasta = new DateTimePicker();
        /// <summary>
        /// Set by Conectar and read by Evento and Grabar. Because it is a struct, it holds default
        /// field values until a terminal has been looked up.
        /// </summary>
        Station estacion;
        // The SDK keeps the callback while attached, so the delegate must stay referenced here.
        fAnalyzerDataCallBack eventoCallBack;

        public FormMonitor()
        {
            Text = "Monitor de Acceso";
            ClientSize = new Size(900, 520);

            Button btnConectar = new Button { Text = "Conectar" };
            Button btnGrabar = new Button { Text = "Grabar" };
            Button btnReproducir = new Button { Text = "Reproducir" };
            btnConectar.Click += Conectar;
            btnGrabar.Click += Grabar;
            btnReproducir.Click += Reproducir;

            dtpDesde.Format = DateTimePickerFormat.Custom;
            dtpDesde.CustomFormat = "dd/MM/yyyy HH:mm";
            // The default playback range is the last hour, since dtpHasta starts at the current
            // time.
            dtpDesde.Value = DateTime.Now.AddHours(-1);
            dtpHasta.Format = DateTimePickerFormat.Custom;
            dtpHasta.CustomFormat = "dd/MM/yyyy HH:mm";
            panelVideo.BackColor = Color.Black;

            lstTerminales.SetBounds(10, 10, 760, 120);
            btnConectar.SetBounds(780, 10, 110, 30);
            panelVideo.SetBounds(10, 140, 420, 330);
            lstEventos.SetBounds(440, 140, 450, 330);
            btnGrabar.SetBounds(10, 480, 100, 30);
            dtpDesde.SetBounds(120, 484, 150, 24);
            dtpHasta.SetBounds(280, 484, 150, 24);
            btnReproducir.SetBounds(440, 480, 100, 30);
            Controls.AddRange(new Control[] { lstTerminales, btnConectar, panelVideo, lstEventos, btnGrabar, dtpDesde, dtpHasta, btnReproducir });

            // Each device appears as its ToString text, and Conectar parses the station number
            // back out of that text, so the two formats must stay in step.
            lstTerminales.Items.AddRange(Data.GetAllDevices().ToArray());
        }

        /// <summary>
        /// Logs into the chosen terminal, starts its live view and subscribes to its events.
        /// </summary>
        internal void Conectar(object sender, EventArgs e)
        {
            if (lstTerminales.SelectedItem == null)
            {
                MessageBox.Show("Seleccione una terminal");
                return;
            }
            // Each line starts with the station number: "Estacion | Descripcion en IP Serial: X".
            int numero = int.Parse(lstTerminales.SelectedItem.ToString().Split('|')[0].Trim());
            estacion = Data.GetStation(numero);
            // On a failed login the method stops here with estacion already replaced, and no video
            // or events are started.
            if (!Function.LoginDevice(estacion.IP, estacion.Port.ToString(), estacion.UserName, estacion.Password))
            {
                return;
            }
            Function.RealPlay(0, panelVideo.Handle);
            // Clears any subscription left from an earlier Conectar before the new one is
            // attached.
            Function.DetachIntelligentEventAll();
            eventoCallBack = new fAnalyzerDataCallBack(Evento);
            Function.AttachIntelligentEventAll(0, eventoCallBack);
        }

        /// <summary>
        /// One access event: the record and its picture go to the database and a line "time | ID |
        /// name" to the events list. It runs on the SDK's thread.
        /// </summary>
        void Evento(uint dwEventType, IntPtr pEventInfo, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser)
        {
            // Only access-control events carry the NET_ACCESS_CTL_EVENT_INFO layout read next, so
            // every other type is ignored.
            if (dwEventType != (uint)EM_EVENT_IVS_TYPE.ACCESS_CTL)
            {
                return;
            }
            NET_ACCESS_CTL_EVENT_INFO info = (NET_ACCESS_CTL_EVENT_INFO)Marshal.PtrToStructure(pEventInfo, typeof(NET_ACCESS_CTL_EVENT_INFO));
            int id;
            // A user ID that is not a number leaves id at 0, and the record is still stored under
            // 0.
            int.TryParse(info.szUserID, out id);
            Record r = new Record
            {
                UserID = id,
                AttDate = info.stuTime.ToDateTime(),
                Door = info.nDoor,
                VerifyMethod = (int)info.emOpenMethod,
                Temperature = ""
            };
            // The record is tied to its terminal through a Task that carries only the IP and
            // serial.
            Data.InsertRecord(new Task { IP = estacion.IP, Serial = estacion.Serial }, r);
            // The picture is copied out of the SDK buffer before the callback returns. When the
            // size is zero, no photo is saved.
            if (dwBufSize > 0)
            {
                byte[] foto = new byte[dwBufSize];
                Marshal.Copy(pBuffer, foto, 0, foto.Length);
                Data.SavePhoto(id, estacion.Serial, Function.SavePictureToFile(foto));
            }
            string linea = r.AttDate.ToString("dd/MM/yyyy HH:mm:ss") + " | " + id + " | " + Data.GetUser(id);
            // BeginInvoke queues the list update on the UI thread without blocking the SDK thread.
            // The lambda captures only the finished string.
            BeginInvoke(new Action(() => lstEventos.Items.Add(linea)));
        }

        internal void Grabar(object sender, EventArgs e)
        {
            Directory.CreateDirectory("Save");
            // For station 3 the file becomes Save/3_yyyyMMdd_HHmmss.dav, stamped with the current
            // time and placed relative to the working directory.
            Function.SaveReadData("Save/" + estacion.Estacion + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".dav");
        }

        void Reproducir(object sender, EventArgs e)
        {
            // Plays channel 0 from dtpDesde to dtpHasta into the live-view panel.
            Function.PlayBack(panelVideo.Handle, 0, dtpDesde.Value, dtpHasta.Value);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Detaching comes before Destory, so no callback is attached when the SDK is released.
            Function.DetachIntelligentEventAll();
            Function.Destory();
            base.OnFormClosing(e);
        }
    }
}
