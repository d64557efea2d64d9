/*
 * Removes a user from an access device for one Task. ConnectDevice logs in with the task's IP,
 * port and credentials and keeps the login handle, which DeleteUser then uses. ConnectDevice must
 * therefore succeed before DeleteUser is called. On a failed login the SDK error is logged and
 * written back to the task through Data.UpdateTask. On a failed removal each returned fail code is
 * turned into a message by GetFailCodeMsg and logged.
 */
using NetSDKCS;
using System;

namespace ServidorAccesoMelnonex
{
    class DeleteUsers
    {
        /// <summary>
        /// Zero means not logged in. It stays zero until ConnectDevice succeeds, and in that state
        /// DeleteUser passes a zero handle to the SDK.
        /// </summary>
        IntPtr m_LoginID = IntPtr.Zero;
        /// <summary>
        /// Supplies the device address, port, credentials and TaskId for status updates.
        /// </summary>
        Task task;
        public DeleteUsers(Task t)
        {
            task = t;
        }
        public bool ConnectDevice()
        {

            // The cast keeps only the low 16 bits in the default unchecked context, so a port
            // above 65535 wraps, for example 65536 becomes 0.
            ushort nPort = (ushort)task.Port;
            Log.AddLog(task.IP + " " + task.UserName);

            NET_DEVICEINFO_Ex deviceInfo = new NET_DEVICEINFO_Ex();
            // Logs in over TCP. deviceInfo is filled by reference but not read afterwards.
            m_LoginID = NETClient.LoginWithHighLevelSecurity(
               task.IP,
                nPort,
                task.UserName,
                task.Password,
                EM_LOGIN_SPAC_CAP_TYPE.TCP,
                IntPtr.Zero,
                ref deviceInfo
            );

            // The SDK returns a zero handle when login fails.
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("DeleteUsers/ConnectDevice:" + NETClient.GetLastError());
                // Writes 2 and -1 to the task, with the SDK error, so the failure is recorded
                // against the task as well as in the log file.
                Data.UpdateTask(task.TaskId, 2, -1, NETClient.GetLastError());
                return false;
            }
            Log.AddLog("Conexión con " + task.IP + " Exitosa!");

            return true;
        }

        /// <summary>
        /// Returns true only if the device accepts the removal of this single ID. On failure it
        /// returns false after logging the reason.
        /// </summary>
        public bool DeleteUser(string szUserID)
        {
            // One fail-code slot per user ID sent; the array must stay as long as userIDs.
            NET_EM_FAILCODE[] failcode = new NET_EM_FAILCODE[1];
            string[] userIDs = { szUserID };

            // The last argument is the timeout value passed to the SDK call.
            if (!NETClient.RemoveOperateAccessUserService(m_LoginID, userIDs, out failcode, 3000))
            {
                // The out parameter replaces the preallocated array, so its length comes from what
                // the SDK returns.
                for (int i = 0; i < failcode.Length; i++)
                {
                    Log.AddLog(GetFailCodeMsg(failcode[i].emCode));
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Turns an SDK fail code into readable text. Some codes get translated Spanish text and
        /// others just get the enum name. NOERROR gives an empty string, and any code not listed
        /// gets a fixed fallback text.
        /// </summary>
        string GetFailCodeMsg(EM_FAILCODE em)
        {
            string szMsg = "";
            switch (em)
            {
                case EM_FAILCODE.UNKNOWN:
                    szMsg = "Error Desconosido";
                    break;
                case EM_FAILCODE.INVALID_PARAM:
                    szMsg = "Parámetro Inválido";
                    break;
                case EM_FAILCODE.INVALID_PASSWORD:
                    szMsg = "Password no válido";
                    break;
                case EM_FAILCODE.INVALID_FP:
                    szMsg = "Huella Inválida";
                    break;
                case EM_FAILCODE.INVALID_FACE:
                    szMsg = "Rostro Inválido";
                    break;
                case EM_FAILCODE.INVALID_CARD:
                    szMsg = "Tarjeta Inválida";
                    break;
                case EM_FAILCODE.INVALID_USER:
                    szMsg = "Usuario Inválido";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBSERVICE:
                    szMsg = "Falla al recuperar el servicio";
                    break;
                case EM_FAILCODE.FAILED_GET_METHOD:
                    szMsg = "Fallo en el método Get";
                    break;
                case EM_FAILCODE.FAILED_GET_SUBCAPS:
                    szMsg = "FAILED_GET_SUBCAPS";
                    break;
                case EM_FAILCODE.ERROR_INSERT_LIMIT:
                    szMsg = "ERROR_INSERT_LIMIT";
                    break;
                case EM_FAILCODE.ERROR_MAX_INSERT_RATE:
                    szMsg = "ERROR_MAX_INSERT_RATE";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FP:
                    szMsg = "FAILED_ERASE_FP";
                    break;
                case EM_FAILCODE.FAILED_ERASE_FACE:
                    szMsg = "FAILED_ERASE_FACE";
                    break;
                case EM_FAILCODE.FAILED_ERASE_CARD:
                    szMsg = "FAILED_ERASE_CARD";
                    break;
                case EM_FAILCODE.NO_RECORD:
                    szMsg = "NO_RECORD";
                    break;
                case EM_FAILCODE.NOMORE_RECORD:
                    szMsg = "NOMORE_RECORD";
                    break;
                case EM_FAILCODE.RECORD_ALREADY_EXISTS:
                    szMsg = "El registro ya existe";
                    break;
                case EM_FAILCODE.MAX_FP_PERUSER:
                    szMsg = "MAX_FP_PERUSER";
                    break;
                case EM_FAILCODE.MAX_CARD_PERUSER:
                    szMsg = "MAX_CARD_PERUSER";
                    break;
                case EM_FAILCODE.EXCEED_MAX_PHOTOSIZE:
                    szMsg = "Excede el tamaño de la foto";
                    break;
                case EM_FAILCODE.INVALID_USERID:
                    szMsg = "INVALID_USERID";
                    break;
                case EM_FAILCODE.EXTRACTFEATURE_FAIL:
                    szMsg = "EXTRACTFEATURE_FAIL";
                    break;
                case EM_FAILCODE.PHOTO_EXIST:
                    szMsg = "La Foto ya existe";
                    break;
                case EM_FAILCODE.PHOTO_OVERFLOW:
                    szMsg = "PHOTO_OVERFLOW";
                    break;
                case EM_FAILCODE.INVALID_PHOTO_FORMAT:
                    szMsg = "INVALID_PHOTO_FORMAT";
                    break;
                case EM_FAILCODE.EXCEED_ADMINISTRATOR_LIMIT:
                    szMsg = "EXCEED_ADMINISTRATOR_LIMIT";
                    break;
                case EM_FAILCODE.NOERROR:
                    break;
                default:
                    szMsg = "UNKNOWN(未知错误)";
                    break;
            }
            return szMsg;
        }
    }
}
