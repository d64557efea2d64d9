/*
 * Runs Function.Init before the message loop, then shows FormMonitor until that window closes.
 */
using ServidorAccesoMelnonex;
using System;
using System.Windows.Forms;

namespace MonitorAccesoMelnonex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Function.Init();
            Application.Run(new FormMonitor());
        }
    }
}
