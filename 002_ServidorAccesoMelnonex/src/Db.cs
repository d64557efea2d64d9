/*
 * Reads the Firebird server, port, user, password and database from the FirebirdMelnonex section
 * of AccesoDH.ini and formats them into a connection string. Connect wraps that string in an
 * FbConnection and returns it without opening it, so callers must open it themselves.
 */
using FirebirdSql.Data.FirebirdClient;
using IniParser;
using System;
using System.IO;
using System.Windows.Forms;

namespace ServidorAccesoMelnonex
{
    /// <summary>
    /// Builds the Firebird connection from the FirebirdMelnonex section of AccesoDH.ini beside the
    /// executable.
    /// </summary>
    class Db
    {
        public static FbConnection Connect()
        {
            string sCnn = StringConnection();
            FbConnection connection = new FbConnection(sCnn);
            try
            {
                return connection;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        public static string StringConnection()
        {
            // BaseDirectory is the executable's folder, so the ini file is found there whatever
            // the working directory is.
            string sPath = AppContext.BaseDirectory + "AccesoDH.ini";
            // On first run an empty ini file is created and an empty string is returned, as if no
            // settings were present.
            if (File.Exists(sPath) == false)
            {
                File.Create(sPath).Dispose();
                return "";
            }

            var parser = new FileIniDataParser();
            IniParser.Model.IniData data = parser.ReadFile(sPath);
            string Server = data["FirebirdMelnonex"]["Server"];
            string User = data["FirebirdMelnonex"]["UserName"];
            string Password = data["FirebirdMelnonex"]["Password"];
            string Port = data["FirebirdMelnonex"]["Port"];
            string DataBase = data["FirebirdMelnonex"]["DataBase"];
            // The ini reader gives null for a missing key, so a missing key gives an empty string
            // instead of a malformed connection string.
            if (Server == null || User == null || Password == null || Port == null || DataBase == null)
            {
                return "";
            }
            // Values made only of spaces are rejected here, but the untrimmed values are what get
            // written into the string below.
            if(Server.Trim().Length == 0 || User.Trim().Length == 0 || Password.Trim().Length == 0 || Port.Trim().Length == 0 || DataBase.Trim().Length == 0)
            {
                return "";
            }
            // For example Server=srv, Port=3050 and DataBase=db give
            // "DataSource=srv;Port=3050;User=…;Password=…;Database=db".
            string stringConnection = string.Format("DataSource={0};Port={1};User={2};Password={3};Database={4}", Server, Port, User, Password, DataBase);
            return stringConnection;
        }
    }
}
