// Stand-in for the terminal SDK's NETClient, written from this project's calls only. Each terminal is
// a file (see TerminalFile): a login opens the file that answers for IP:port, and every call reads it
// and writes its changes back. Live video, recording and playback are not rebuilt: they hand back
// handles and true, and recording writes an empty file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace NetSDKCS
{
    public static class NETClient
    {
        static long lastHandle;
        static string lastError = "";
        // login handle -> the terminal's file
        static readonly ConcurrentDictionary<IntPtr, string> logins = new ConcurrentDictionary<IntPtr, string>();
        // user search handle -> login handle
        static readonly ConcurrentDictionary<IntPtr, IntPtr> userSearches = new ConcurrentDictionary<IntPtr, IntPtr>();
        static readonly ConcurrentDictionary<IntPtr, Queue<TerminalRecord>> recordSearches = new ConcurrentDictionary<IntPtr, Queue<TerminalRecord>>();
        static readonly ConcurrentDictionary<IntPtr, bool> liveViews = new ConcurrentDictionary<IntPtr, bool>();
        static readonly ConcurrentDictionary<IntPtr, CancellationTokenSource> subscriptions = new ConcurrentDictionary<IntPtr, CancellationTokenSource>();

        static IntPtr NewHandle()
        {
            return new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        static bool Fail(string error)
        {
            lastError = error;
            return false;
        }

        static T Read<T>(IntPtr p)
        {
            return (T)Marshal.PtrToStructure(p, typeof(T));
        }

        static void WriteFailCode(IntPtr pFailCode, int index, int max, EM_FAILCODE code)
        {
            if (pFailCode != IntPtr.Zero && index < max)
                Marshal.StructureToPtr(new NET_EM_FAILCODE { emCode = code }, pFailCode + index * Marshal.SizeOf(typeof(NET_EM_FAILCODE)), false);
        }

        static TerminalFile Open(IntPtr lLoginID, out string path)
        {
            if (!logins.TryGetValue(lLoginID, out path))
            {
                Fail("Invalid login handle");
                return null;
            }
            return TerminalFile.Load(path);
        }

        public static string GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// Ignores its arguments and answers true, unlike the NetSDK, whose Init starts the native
        /// client and keeps cbDisConnect to report devices that drop; that callback never fires
        /// here.
        /// </summary>
        public static bool Init(fDisConnectCallBack cbDisConnect, IntPtr dwUser, object stuInitParam)
        {
            return true;
        }

        public static bool LogOpen(NET_LOG_SET_PRINT_INFO logInfo)
        {
            return true;
        }

        /// <summary>
        /// Does nothing, so no reconnect callback ever fires, unlike the NetSDK, which calls
        /// cbAutoConnect when a dropped device comes back.
        /// </summary>
        public static void SetAutoReconnect(fHaveReConnectCallBack cbAutoConnect, IntPtr dwUser) { }

        public static void SetNetworkParam(NET_PARAM netParam) { }

        public static void Cleanup()
        {
            foreach (CancellationTokenSource s in subscriptions.Values)
                s.Cancel();
            subscriptions.Clear();
            logins.Clear();
            userSearches.Clear();
            recordSearches.Clear();
            liveViews.Clear();
        }

        public static IntPtr LoginWithHighLevelSecurity(string pchDVRIP, ushort wDVRPort, string pchUserName, string pchPassword, EM_LOGIN_SPAC_CAP_TYPE emSpecCap, IntPtr pCapParam, ref NET_DEVICEINFO_Ex lpDeviceInfo)
        {
            string path = TerminalFile.PathOf(pchDVRIP, wDVRPort);
            if (!File.Exists(path))
            {
                Fail("No terminal answers at " + pchDVRIP + ":" + wDVRPort);
                return IntPtr.Zero;
            }
            TerminalFile t = TerminalFile.Load(path);
            if (t.UserName != pchUserName || t.Password != pchPassword)
            {
                Fail("Wrong user name or password for " + pchDVRIP + ":" + wDVRPort);
                return IntPtr.Zero;
            }
            IntPtr h = NewHandle();
            logins[h] = path;
            return h;
        }

        public static bool Logout(IntPtr lLoginID)
        {
            string path;
            return logins.TryRemove(lLoginID, out path) || Fail("Invalid login handle");
        }

        /// <summary>
        /// emType is ignored: obj is always treated as version info and only its serial number is
        /// filled, unlike the NetSDK, which answers the state asked for.
        /// </summary>
        public static bool QueryDevState(IntPtr lLoginID, EM_DEVICE_STATE emType, ref object obj, Type typeName, int waittime)
        {
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            NET_DEV_VERSION_INFO info = (NET_DEV_VERSION_INFO)obj;
            info.szDevSerialNo = t.Serial;
            obj = info;
            return true;
        }

        /// <summary>NETINTERFACE: the terminal has one interface, the address it answers at.</summary>
        public static bool QueryDevState(IntPtr lLoginID, int nType, ref object[] objs, Type typeName, int waittime)
        {
            string path;
            if (Open(lLoginID, out path) == null)
                return false;
            NET_DEV_NETINTERFACE_INFO info = (NET_DEV_NETINTERFACE_INFO)objs[0];
            string name = Path.GetFileNameWithoutExtension(path);
            info.szIP = name.Substring(0, name.LastIndexOf('_'));
            objs[0] = info;
            return true;
        }

        /// <summary>
        /// emType and pInBuf are ignored, and the capabilities are fixed apart from the file's face
        /// and fingerprint flags, unlike the NetSDK, which reports what the device supports.
        /// </summary>
        public static bool GetDevCaps(IntPtr lLoginID, EM_DEVCAP_TYPE emType, IntPtr pInBuf, IntPtr pOutBuf, int nWaitTime)
        {
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            NET_OUT_AC_CAPS caps = Read<NET_OUT_AC_CAPS>(pOutBuf);
            caps.stuACCaps.nChannels = 1;
            caps.stuACCaps.nSupportFingerPrint = t.FingerPrint ? 2 : 1;
            caps.stuACCaps.bHasFaceAuth = t.Face;
            caps.stuUserCaps.nMaxUsers = 10000;
            caps.stuUserCaps.nMaxFingerPrintsPerUser = t.FingerPrint ? 3 : 0;
            caps.stuFaceCaps.nMaxFace = t.Face ? 10000 : 0;
            caps.stuFaceCaps.nMaxPhotoSize = 102400;
            caps.stuFaceCaps.bIsSupportGetPhoto = t.Face;
            Marshal.StructureToPtr(caps, pOutBuf, false);
            return true;
        }

        /// <summary>
        /// Searches access-control card records whatever emType asks for, unlike the NetSDK, which
        /// searches the record type given.
        /// </summary>
        public static bool FindRecord(IntPtr lLoginID, EM_NET_RECORD_TYPE emType, object pQueryCondition, Type stuType, ref IntPtr lFindeHandle, int waittime)
        {
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX cond = (NET_FIND_RECORD_ACCESSCTLCARDREC_CONDITION_EX)pQueryCondition;
            DateTime from = cond.stStartTime.ToDateTime(), to = cond.stEndTime.ToDateTime();
            lFindeHandle = NewHandle();
            recordSearches[lFindeHandle] = new Queue<TerminalRecord>(t.Records.Where(r => !cond.bTimeEnable || (r.Time >= from && r.Time <= to)));
            return true;
        }

        public static bool QueryRecordCount(IntPtr lFindeHandle, ref int nRecordCount, int waittime)
        {
            Queue<TerminalRecord> found;
            if (!recordSearches.TryGetValue(lFindeHandle, out found))
                return Fail("Invalid find handle");
            nRecordCount = found.Count;
            return true;
        }

        /// <summary>Replaces the caller's list with the next records, at most nMaxNum of them.</summary>
        public static bool FindNextRecord(IntPtr lFindeHandle, int nMaxNum, ref int nRetNum, ref List<object> ls, Type stuType, int waittime)
        {
            Queue<TerminalRecord> found;
            if (!recordSearches.TryGetValue(lFindeHandle, out found))
                return Fail("Invalid find handle");
            ls = new List<object>();
            while (ls.Count < nMaxNum && found.Count > 0)
            {
                TerminalRecord r = found.Dequeue();
                ls.Add(new NET_RECORDSET_ACCESS_CTL_CARDREC
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(NET_RECORDSET_ACCESS_CTL_CARDREC)),
                    szUserID = r.UserID,
                    stuTime = NET_TIME.FromDateTime(r.Time),
                    nDoor = r.Door,
                    emMethod = (EM_DOOROPEN_METHOD)r.Method,
                    bStatus = r.Status
                });
            }
            nRetNum = ls.Count;
            return nRetNum > 0;
        }

        public static bool FindRecordClose(IntPtr lFindHandle)
        {
            Queue<TerminalRecord> found;
            return recordSearches.TryRemove(lFindHandle, out found) || Fail("Invalid find handle");
        }

        public static IntPtr StartFindUserInfo(IntPtr lLoginID, ref NET_IN_USERINFO_START_FIND pstIn, ref NET_OUT_USERINFO_START_FIND pstOut, int nWaitTime)
        {
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return IntPtr.Zero;
            pstOut.nTotalCount = t.Users.Count;
            IntPtr h = NewHandle();
            userSearches[h] = lLoginID;
            return h;
        }

        /// <summary>Writes up to nCount users from nStartNo into pstuInfo; past the last one it answers true with none.</summary>
        public static bool DoFindUserInfo(IntPtr lFindHandle, ref NET_IN_USERINFO_DO_FIND pstIn, ref NET_OUT_USERINFO_DO_FIND pstOut, int nWaitTime)
        {
            IntPtr login;
            string path;
            if (!userSearches.TryGetValue(lFindHandle, out login))
                return Fail("Invalid find handle");
            TerminalFile t = Open(login, out path);
            if (t == null)
                return false;
            int n = Math.Max(Math.Min(Math.Min(pstIn.nCount, pstOut.nMaxNum), t.Users.Count - pstIn.nStartNo), 0);
            pstOut.nRetNum = n;
            int size = Marshal.SizeOf(typeof(NET_ACCESS_USER_INFO));
            for (int i = 0; i < n; i++)
                Marshal.StructureToPtr(t.Users[pstIn.nStartNo + i].ToInfo(), pstOut.pstuInfo + i * size, false);
            return true;
        }

        public static bool StopFindUserInfo(IntPtr lFindHandle)
        {
            IntPtr login;
            return userSearches.TryRemove(lFindHandle, out login) || Fail("Invalid find handle");
        }

        /// <summary>Adds each user, or replaces the fields of one already there.</summary>
        public static bool InsertOperateAccessUserService(IntPtr lLoginID, NET_ACCESS_USER_INFO[] stuUserInfo, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            stuFailCode = new NET_EM_FAILCODE[stuUserInfo.Length];
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            bool ok = true;
            for (int i = 0; i < stuUserInfo.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(stuUserInfo[i].szUserID))
                {
                    stuFailCode[i].emCode = EM_FAILCODE.INVALID_USERID;
                    ok = Fail("Invalid user ID");
                    continue;
                }
                TerminalUser u = t.Find(stuUserInfo[i].szUserID);
                if (u == null)
                {
                    u = new TerminalUser();
                    t.Users.Add(u);
                }
                u.Set(stuUserInfo[i]);
            }
            t.Save(path);
            return ok;
        }

        /// <summary>Removes each user with its photo and fingerprints.</summary>
        public static bool RemoveOperateAccessUserService(IntPtr lLoginID, string[] userIDs, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            return ForEachUser(lLoginID, userIDs, out stuFailCode, (t, u, i) => t.Users.Remove(u));
        }

        public static bool InsertOperateAccessFingerprintService(IntPtr lLoginID, NET_ACCESS_FINGERPRINT_INFO[] stuFingerprintInfo, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            return ForEachUser(lLoginID, stuFingerprintInfo.Select(f => f.szUserID).ToArray(), out stuFailCode, (t, u, i) =>
            {
                NET_ACCESS_FINGERPRINT_INFO f = stuFingerprintInfo[i];
                for (int p = 0; p < f.nPacketNum; p++)
                {
                    byte[] packet = new byte[f.nPacketLen];
                    Marshal.Copy(f.szFingerPrintInfo + p * f.nPacketLen, packet, 0, f.nPacketLen);
                    u.Fingerprints.Add(packet);
                }
            });
        }

        public static bool RemoveOperateAccessFingerprintService(IntPtr lLoginID, string[] userIDs, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            return ForEachUser(lLoginID, userIDs, out stuFailCode, (t, u, i) => u.Fingerprints.Clear());
        }

        /// <summary>
        /// Runs change on each listed user (with its index) and saves the file; an ID that isn't there gets
        /// INVALID_USERID and makes the answer false.
        /// </summary>
        static bool ForEachUser(IntPtr lLoginID, string[] userIDs, out NET_EM_FAILCODE[] stuFailCode, Action<TerminalFile, TerminalUser, int> change)
        {
            stuFailCode = new NET_EM_FAILCODE[userIDs.Length];
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            bool ok = true;
            for (int i = 0; i < userIDs.Length; i++)
            {
                TerminalUser u = t.Find(userIDs[i]);
                if (u == null)
                {
                    stuFailCode[i].emCode = EM_FAILCODE.INVALID_USERID;
                    ok = Fail("No user " + userIDs[i] + " on the terminal");
                    continue;
                }
                change(t, u, i);
            }
            t.Save(path);
            return ok;
        }

        public static bool OperateAccessFingerprintService(IntPtr lLoginID, EM_ACCESS_CTL_FINGERPRINT_SERVICE emtype, IntPtr pInParam, IntPtr pOutParam, int nWaitTime)
        {
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return false;
            NET_IN_ACCESS_FINGERPRINT_SERVICE_GET stuIn = Read<NET_IN_ACCESS_FINGERPRINT_SERVICE_GET>(pInParam);
            NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET stuOut = Read<NET_OUT_ACCESS_FINGERPRINT_SERVICE_GET>(pOutParam);
            TerminalUser u = t.Find(stuIn.szUserID);
            if (u == null)
                return Fail("No user " + stuIn.szUserID + " on the terminal");
            // Templates lie back to back, each padded with zeros to the longest one.
            int len = u.Fingerprints.Count == 0 ? 0 : u.Fingerprints.Max(f => f.Length);
            if (len * u.Fingerprints.Count > stuOut.nMaxFingerDataLength)
                return Fail("Fingerprint buffer too small");
            for (int i = 0; i < u.Fingerprints.Count; i++)
            {
                byte[] packet = new byte[len];
                Array.Copy(u.Fingerprints[i], packet, u.Fingerprints[i].Length);
                Marshal.Copy(packet, 0, stuOut.pbyFingerData + i * len, len);
            }
            stuOut.nRetFingerPrintCount = u.Fingerprints.Count;
            stuOut.nSinglePacketLength = len;
            Marshal.StructureToPtr(stuOut, pOutParam, false);
            return true;
        }

        public static bool OperateAccessFaceService(IntPtr lLoginID, EM_NET_ACCESS_CTL_FACE_SERVICE emtype, IntPtr pstInParam, IntPtr pstOutParam, int nWaitTime)
        {
            int infoSize = Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO));
            if (emtype == EM_NET_ACCESS_CTL_FACE_SERVICE.GET)
            {
                string path;
                TerminalFile t = Open(lLoginID, out path);
                if (t == null)
                    return false;
                bool ok = true;
                NET_IN_ACCESS_FACE_SERVICE_GET stuIn = Read<NET_IN_ACCESS_FACE_SERVICE_GET>(pstInParam);
                NET_OUT_ACCESS_FACE_SERVICE_GET stuOut = Read<NET_OUT_ACCESS_FACE_SERVICE_GET>(pstOutParam);
                for (int i = 0; i < stuIn.nUserNum && i < stuOut.nMaxRetNum; i++)
                {
                    IntPtr pInfo = stuOut.pFaceInfo + i * infoSize;
                    NET_ACCESS_FACE_INFO info = Read<NET_ACCESS_FACE_INFO>(pInfo);
                    TerminalUser u = t.Find(stuIn.szUserID[i].userID);
                    EM_FAILCODE code = u == null ? EM_FAILCODE.INVALID_USERID
                        : u.Photo == null ? EM_FAILCODE.NO_RECORD
                        : u.Photo.Length > info.nInFacePhotoLen[0] ? EM_FAILCODE.EXCEED_MAX_PHOTOSIZE
                        : EM_FAILCODE.NOERROR;
                    WriteFailCode(stuOut.pFailCode, i, stuOut.nMaxRetNum, code);
                    if (code != EM_FAILCODE.NOERROR)
                    {
                        ok = Fail("No face photo for user " + stuIn.szUserID[i].userID + ": " + code);
                        continue;
                    }
                    Marshal.Copy(u.Photo, 0, info.pFacePhoto[0], u.Photo.Length);
                    info.szUserID = u.UserID;
                    info.nFacePhoto = 1;
                    info.nOutFacePhotoLen[0] = u.Photo.Length;
                    Marshal.StructureToPtr(info, pInfo, false);
                }
                return ok;
            }

            // INSERT stores each user's photo, REMOVE deletes it (null).
            List<string> ids = new List<string>();
            List<byte[]> photos = new List<byte[]>();
            IntPtr pFailCode;
            int maxRet;
            if (emtype == EM_NET_ACCESS_CTL_FACE_SERVICE.INSERT)
            {
                NET_IN_ACCESS_FACE_SERVICE_INSERT stuIn = Read<NET_IN_ACCESS_FACE_SERVICE_INSERT>(pstInParam);
                NET_OUT_ACCESS_FACE_SERVICE_INSERT stuOut = Read<NET_OUT_ACCESS_FACE_SERVICE_INSERT>(pstOutParam);
                for (int i = 0; i < stuIn.nFaceInfoNum; i++)
                {
                    NET_ACCESS_FACE_INFO info = Read<NET_ACCESS_FACE_INFO>(stuIn.pFaceInfo + i * infoSize);
                    byte[] photo = new byte[info.nInFacePhotoLen[0]];
                    Marshal.Copy(info.pFacePhoto[0], photo, 0, photo.Length);
                    ids.Add(info.szUserID);
                    photos.Add(photo);
                }
                pFailCode = stuOut.pFailCode;
                maxRet = stuOut.nMaxRetNum;
            }
            else
            {
                NET_IN_ACCESS_FACE_SERVICE_REMOVE stuIn = Read<NET_IN_ACCESS_FACE_SERVICE_REMOVE>(pstInParam);
                NET_OUT_ACCESS_FACE_SERVICE_REMOVE stuOut = Read<NET_OUT_ACCESS_FACE_SERVICE_REMOVE>(pstOutParam);
                for (int i = 0; i < stuIn.nUserNum; i++)
                {
                    ids.Add(stuIn.szUserID[i].userID);
                    photos.Add(null);
                }
                pFailCode = stuOut.pFailCode;
                maxRet = stuOut.nMaxRetNum;
            }
            NET_EM_FAILCODE[] codes;
            bool changed = ForEachUser(lLoginID, ids.ToArray(), out codes, (t, u, i) => u.Photo = photos[i]);
            for (int i = 0; i < codes.Length; i++)
                WriteFailCode(pFailCode, i, maxRet, codes[i].emCode);
            return changed;
        }

        /// <summary>
        /// Subscribes to the terminal's events: each record that appears in its file after this call
        /// is delivered once to cbAnalyzerData as an access-control event, with the user's face photo
        /// as the picture when the terminal holds one.
        /// </summary>
        public static IntPtr RealLoadPicture(IntPtr lLoginID, int nChannelID, uint dwAlarmType, bool bNeedPicFile, fAnalyzerDataCallBack cbAnalyzerData, IntPtr dwUser, IntPtr reserved)
        {
            // nChannelID, dwAlarmType and bNeedPicFile are ignored, and events come from rereading
            // the file every 500 ms, unlike the NetSDK, where the device pushes them.
            string path;
            TerminalFile t = Open(lLoginID, out path);
            if (t == null)
                return IntPtr.Zero;
            int seen = t.Records.Count;
            IntPtr h = NewHandle();
            CancellationTokenSource subscription = new CancellationTokenSource();
            subscriptions[h] = subscription;
            new Thread(() =>
            {
                while (!subscription.Token.WaitHandle.WaitOne(500))
                {
                    try
                    {
                        TerminalFile now = TerminalFile.Load(path);
                        for (; seen < now.Records.Count && !subscription.IsCancellationRequested; seen++)
                            Deliver(now, now.Records[seen], cbAnalyzerData, dwUser);
                    }
                    catch (IOException) { }         // the file is being written: read it next time
                    catch (InvalidOperationException) { }
                }
            }) { IsBackground = true }.Start();
            return h;
        }

        static void Deliver(TerminalFile t, TerminalRecord r, fAnalyzerDataCallBack cb, IntPtr dwUser)
        {
            NET_ACCESS_CTL_EVENT_INFO info = new NET_ACCESS_CTL_EVENT_INFO
            {
                szUserID = r.UserID,
                stuTime = NET_TIME.FromDateTime(r.Time),
                nDoor = r.Door,
                emOpenMethod = (EM_DOOROPEN_METHOD)r.Method
            };
            TerminalUser u = t.Find(r.UserID);
            byte[] picture = u == null || u.Photo == null ? new byte[0] : u.Photo;
            IntPtr pInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_CTL_EVENT_INFO)));
            IntPtr pPicture = Marshal.AllocHGlobal(Math.Max(picture.Length, 1));
            try
            {
                Marshal.StructureToPtr(info, pInfo, false);
                Marshal.Copy(picture, 0, pPicture, picture.Length);
                cb((uint)EM_EVENT_IVS_TYPE.ACCESS_CTL, pInfo, pPicture, (uint)picture.Length, dwUser);
            }
            finally
            {
                Marshal.FreeHGlobal(pInfo);
                Marshal.FreeHGlobal(pPicture);
            }
        }

        public static bool StopLoadPic(IntPtr lAnalyzerHandle)
        {
            CancellationTokenSource subscription;
            if (!subscriptions.TryRemove(lAnalyzerHandle, out subscription))
                return Fail("Invalid subscription handle");
            subscription.Cancel();
            return true;
        }

        /// <summary>
        /// nChannelID and hWnd are ignored and nothing is drawn, unlike the NetSDK, which shows the
        /// live video in hWnd; the handle only serves StopRealPlay and SaveRealData.
        /// </summary>
        public static IntPtr RealPlay(IntPtr lLoginID, int nChannelID, IntPtr hWnd)
        {
            if (!logins.ContainsKey(lLoginID))
            {
                Fail("Invalid login handle");
                return IntPtr.Zero;
            }
            IntPtr h = NewHandle();
            liveViews[h] = true;
            return h;
        }

        public static bool StopRealPlay(IntPtr lRealHandle)
        {
            bool live;
            return liveViews.TryRemove(lRealHandle, out live) || Fail("Invalid live view handle");
        }

        /// <summary>Records a live view: the stand-in writes an empty file.</summary>
        public static bool SaveRealData(IntPtr lRealHandle, string pchFileName)
        {
            if (!liveViews.ContainsKey(lRealHandle))
                return Fail("Invalid live view handle");
            File.WriteAllBytes(pchFileName, new byte[0]);
            return true;
        }

        /// <summary>
        /// Only checks the login; emType and pValue have no effect here, unlike the NetSDK, which
        /// sets the device's mode.
        /// </summary>
        public static bool SetDeviceMode(IntPtr lLoginID, EM_USEDEV_MODE emType, IntPtr pValue)
        {
            return logins.ContainsKey(lLoginID) || Fail("Invalid login handle");
        }

        /// <summary>
        /// Returns a bare handle, plays nothing and leaves pstNetOut as passed, unlike the NetSDK,
        /// which plays back the recording of that time range.
        /// </summary>
        public static IntPtr PlayBackByTime(IntPtr lLoginID, int nChannelID, NET_IN_PLAY_BACK_BY_TIME_INFO pstNetIn, ref NET_OUT_PLAY_BACK_BY_TIME_INFO pstNetOut)
        {
            if (!logins.ContainsKey(lLoginID))
            {
                Fail("Invalid login handle");
                return IntPtr.Zero;
            }
            return NewHandle();
        }

        /// <summary>
        /// Answers true for any handle and type, even a handle PlayBackByTime never gave.
        /// </summary>
        public static bool PlayBackControl(IntPtr lPlayHandle, PlayBackType type)
        {
            return true;
        }
    }
}
