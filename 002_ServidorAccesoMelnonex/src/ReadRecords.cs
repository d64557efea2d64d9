/*
 * Reads access-control card records whose time falls between the task's DateIni and DateEnd from a
 * terminal, and inserts each record that has a numeric user ID into the database. ConnectDevice
 * must run first to set the login handle. StartQuery then opens a record search on that handle,
 * GetRecordCount reports how many records match, and ReadAllRecords fetches up to max records in a
 * single FindNextRecord call. Records with a non-numeric user ID are logged instead of stored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetSDKCS;
using System.Runtime.InteropServices;

namespace ServidorAccesoMelnonex
{
    class ReadRecords
    {
        private Task task;
        private IntPtr m_LoginID = IntPtr.Zero;                                                  // 登入ID / login ID
        /// <summary>
        /// Record search handle; zero means no search is open.
        /// </summary>
        private IntPtr m_FindDoorRecordID = IntPtr.Zero;
        public ReadRecords(Task t)
        {
            this.task = t;
        }

        /// <summary>
        /// Same login as elsewhere: on failure it logs, passes 2, -1 and the SDK error to
        /// Data.UpdateTask, and returns false.
        /// </summary>
        public bool ConnectDevice()
        {
            ushort port = (ushort)task.Port;
            Log.AddLog(task.IP + " " + task.UserName);

            NET_DEVICEINFO_Ex stDevInfo = new NET_DEVICEINFO_Ex();

            // 登入，取得登入ID
            // Login, and get login ID
            m_LoginID = NETClient.LoginWithHighLevelSecurity(task.IP, port, task.UserName, task.Password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref stDevInfo);
            if (IntPtr.Zero == m_LoginID)
            {
                Log.AddLog("ReadRecords/ConnectDevice:" + NETClient.GetLastError());
                Data.UpdateTask(task.TaskId, 2, -1, NETClient.GetLastError());
                return false;
            }
            Log.AddLog("Conexión con " + task.IP + " Exitosa!");
            return true;
        }


        /// <summary>
        /// With no open search, opens one filtered by the task's time range and returns whether
        /// that succeeded. With a search already open, it closes that search, resets the handle,
        /// logs and returns false, so a second call ends the search instead of restarting it.
        /// </summary>
        public bool StartQuery()
        {
            if (IntPtr.Zero == m_FindDoorRecordID)
            {
                // 开始查询事件
                // start find record
                NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX stFindCond = new NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX();
                stFindCond.dwSize = (uint)Marshal.SizeOf(typeof(NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX));// 结构体大小 / the size of structure


                stFindCond.bTimeEnable = true;                                                              // 根据查询条件填写对应字段 / fill in the field according to query condition

                // 开始时间
                // Start time
                stFindCond.stStartTime = NET_TIME.FromDateTime(task.DateIni);

                // 结束时间
                // End time
                stFindCond.stEndTime = NET_TIME.FromDateTime(task.DateEnd);

                // 查询条件结构体 / Query params structure
                if (!NETClient.FindRecord(m_LoginID, EM_NET_RECORD_TYPE.ACCESSCTLCARDREC_EX, stFindCond, typeof(NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX), ref m_FindDoorRecordID, 10000))
                {
                    Log.AddLog("ReadRecords/StartQuery:" + NETClient.GetLastError());
                    return false;
                }
                return true;

            }
            else
            {
                NETClient.FindRecordClose(m_FindDoorRecordID);
                this.m_FindDoorRecordID = IntPtr.Zero;
                Log.AddLog("ReadRecords/StartQuery:No hay registros por leer");
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when no search is open, when the count query fails and when it throws, so a 0
        /// alone does not tell an empty result from an error.
        /// </summary>
        public int GetRecordCount()
        {
            if (IntPtr.Zero == m_FindDoorRecordID)
            {
                return 0;
            }

            // 查询记录条数
            // Query the count of records
            int nRecordCount = 0;

            try
            {
                if (NETClient.QueryRecordCount(m_FindDoorRecordID, ref nRecordCount, 3000))
                {
                    return nRecordCount;
                }
                else
                {
                    Log.AddLog("ReadRecords/GetRecordCount:" + NETClient.GetLastError());
                    return 0;
                }
            }
            catch (NETClientExcetion nex)
            {
                Log.AddLog("ReadRecords/GetRecordCount:" + NETClient.GetLastError() + " " + nex.Message);
                return 0;
            }
            catch (Exception ex)
            {
                Log.AddLog("ReadRecords/GetRecordCount:" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Pre-fills max record structs with dwSize set, passes the list to FindNextRecord with a
        /// 10000 ms timeout, and then converts every entry in the list. A max of 0 or less gives an
        /// empty list.
        /// </summary>
        public void ReadAllRecords(int max)
        {
            int nRetRecordNum = 0;
            List<object> recordList = new List<object>();
            for (int i = 0; i < max; ++i)
            {
                NET_RECORDSET_ACCESS_CTL_CARDREC dcr = new NET_RECORDSET_ACCESS_CTL_CARDREC();
                dcr.dwSize = (uint)Marshal.SizeOf(typeof(NET_RECORDSET_ACCESS_CTL_CARDREC));    // 结构体大小 / the size of struct
                recordList.Add(dcr);
            }

            NETClient.FindNextRecord(m_FindDoorRecordID, max, ref nRetRecordNum, ref recordList, typeof(NET_RECORDSET_ACCESS_CTL_CARDREC), 10000);
            foreach (var r in recordList)
            {
                NET_RECORDSET_ACCESS_CTL_CARDREC record = (NET_RECORDSET_ACCESS_CTL_CARDREC)r;
                // Temperature, IP and Serial stay empty strings; only the fields below are taken
                // from the device record.
                Record dc = new Record()
                {
                    UserID = 0,
                    AttDate = DateTime.Now,
                    Door = 0,
                    VerifyMethod = 0,
                    Temperature = "",
                    IP = "",
                    Serial = ""
                };

                int userId;
                // An ID such as "125" is stored as user 125 with the record time converted to
                // local time. Empty or non-numeric IDs are logged as tab-separated fields and not
                // stored.
                if (int.TryParse(record.szUserID, out userId))
                {
                    dc.UserID = userId;
                    dc.AttDate = record.stuTime.ToDateTime().ToLocalTime();
                    dc.Door = record.nDoor;
                    dc.VerifyMethod = (int)record.emMethod;
                    Data.InsertRecord(task, dc);
                }
                else
                {
                    string log = record.szUserID + "\t";
                    log += record.stuTime.ToDateTime().ToLocalTime() + "\t";
                    log += record.bStatus.ToString() + "\t";
                    log += record.nDoor.ToString() + "\t";
                    log += ((int)record.emMethod).ToString() + "\n";
                    Log.AddLog("Error al leer el Registro:" + log);
                }


            }
        }






    }
}
