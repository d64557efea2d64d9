using System.IO;
using System.Threading;

namespace ServidorAccesoMelnonex
{
    /// <summary>
    /// The task server: takes the pending tasks of the Tasks table one at a time, runs each against
    /// its terminal and closes it with its result.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // Every face and fingerprint file goes through tmp/ under the working directory.
            Directory.CreateDirectory("tmp");
            Function.Init();
            while (true)
            {
                if (!RunNextTask())
                {
                    Thread.Sleep(5000);
                }
            }
        }

        /// <summary>
        /// One pass: runs the first pending task and closes it (Status 2; Result 0 with the count
        /// handled, or -1 with the reason). A failed login is closed by the task's class itself.
        /// Returns false when no task was pending.
        /// </summary>
        public static bool RunNextTask()
        {
            Task t = Data.GetNewTask();
            if (t.TaskId == 0)
            {
                return false;
            }
            t.isFace = Data.TypeBiometric("Face", t.Serial);
            t.isFP = Data.TypeBiometric("FP", t.Serial);
            Log.AddLog("Tarea " + t.TaskId + " tipo " + t.Type + " en " + t.IP);

            switch (t.Type)
            {
                case 1:
                    RegisterDevice register = new RegisterDevice(t);
                    if (register.ConnectDevice())
                    {
                        ProcessResult r = register.GetInfo();
                        Data.UpdateTask(t.TaskId, r.Status, r.Result, r.ResultMessage);
                    }
                    break;
                case 2:
                    ReadRecords records = new ReadRecords(t);
                    if (records.ConnectDevice())
                    {
                        if (!records.StartQuery())
                        {
                            Data.UpdateTask(t.TaskId, 2, -1, "No se pudo consultar los registros: " + Function.GetLastError());
                            break;
                        }
                        int count = records.GetRecordCount();
                        records.ReadAllRecords(count);
                        Data.UpdateTask(t.TaskId, 2, 0, count + " registros leídos");
                    }
                    break;
                case 3:
                    ReadAllUsers allUsers = new ReadAllUsers(t);
                    if (allUsers.ConnectDevice())
                    {
                        allUsers.GetAllUser();
                        Data.UpdateTask(t.TaskId, 2, 0, allUsers.AddUsersToDb() + " usuarios leídos");
                    }
                    break;
                case 4:
                    ReadOneUser oneUser = new ReadOneUser(t);
                    if (oneUser.ConnectDevice())
                    {
                        oneUser.GetAllUser();
                        Data.UpdateTask(t.TaskId, 2, 0, oneUser.AddUsersToDb() + " usuarios leídos");
                    }
                    break;
                case 5:
                    WriteUsers write = new WriteUsers(t);
                    if (write.ConnectDevice())
                    {
                        Data.UpdateTask(t.TaskId, 2, 0, write.AddUsersToDevice() + " usuarios escritos");
                    }
                    break;
                case 6:
                    DeleteUsers delete = new DeleteUsers(t);
                    if (delete.ConnectDevice())
                    {
                        int deleted = 0;
                        for (int id = t.IdIni; id <= t.IdEnd; id++)
                        {
                            if (delete.DeleteUser(id.ToString()))
                            {
                                deleted++;
                            }
                        }
                        Data.UpdateTask(t.TaskId, 2, 0, deleted + " usuarios borrados");
                    }
                    break;
                default:
                    Data.UpdateTask(t.TaskId, 2, -1, "Tipo de tarea desconocido: " + t.Type);
                    break;
            }
            return true;
        }
    }
}
