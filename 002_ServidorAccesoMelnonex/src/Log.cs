/*
 * Appends a timestamped line, prefixed with "DH |", to log/acceso.log and returns that line. The
 * log and directory are created when missing. The path is relative to the current working
 * directory, not the executable's folder.
 */
using System;
using System.IO;

namespace ServidorAccesoMelnonex
{
    class Log
    {
        public static string AddLog(string msg)
        {


            // The timestamp uses the current culture's default date format.
            msg = "DH | "+DateTime.Now.ToString() +" | " + msg;

            if (Directory.Exists("log") == false)
                Directory.CreateDirectory("log");

            string filename = "./log/acceso.log";
            if (File.Exists(filename) == false)
            {
                File.Create(filename).Dispose();
            }

            using (StreamWriter sw = new StreamWriter(filename, append: true)) {

                sw.WriteLine(msg);
            }
            return msg;
        }
    }
}
