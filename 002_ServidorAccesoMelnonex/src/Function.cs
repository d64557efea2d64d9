/*
 * Wraps the NetSDK `NETClient` API in one static class that holds a single device session. `Init`
 * starts the SDK with disconnect, reconnect and download-progress delegates. `LoginDevice` then
 * stores a login handle, which `RealPlay`, `PlayBack`, `AttachIntelligentEventAll` and
 * `LogoutDevice` pass back to the SDK. The live-view, playback and event-subscription handles are
 * kept in static fields, so a new request either stops, toggles or refuses the one already held.
 * Most failures surface as a MessageBox and a false result, and `Destory` logs out and cleans up
 * the SDK. The rest are marshalling helpers: they copy structures to and from unmanaged memory
 * taken with `AllocHGlobal`, and the caller must release that memory with `Free`.
 */
using System;
using System.Runtime.InteropServices;
using NetSDKCS;
using System.Windows.Forms;
using System.IO;


namespace ServidorAccesoMelnonex
{
    /// <summary>
    /// Every member is static, so every caller in the process shares one SDK session, one login and
    /// one set of handles.
    /// </summary>
    class Function
    {
        /// <summary>
        /// Unlike the other handles, this one can be written from outside. Whatever is set here is
        /// what the live view, playback, event subscription and logout pass to the SDK.
        /// </summary>
        public static nint LoginID
        {
            set { loginID_ = value; }
            get { return loginID_; }
        }

        /// <summary>
        /// Only `RealPlay` and `PlayBack` change it, and `IntPtr.Zero` means no live view is
        /// running.
        /// </summary>
        public static nint RealPlayID
        {
            get { return realPlayID_; }
        }

        /// <summary>
        /// `IntPtr.Zero` means no playback; `PlayBack` sets it on start and clears it on its stop
        /// branch.
        /// </summary>
        public static nint PlayBackID
        {
            get { return playBackID_; }
        }
        
        /// <summary>
        /// Reset to a new struct at the start of each `LoginDevice` call, then filled by the SDK
        /// through the ref argument.
        /// </summary>
        public static NET_DEVICEINFO_Ex DeviceInfo
        {
            get { return deviceInfo_; }
        }


        //主动注册所用IP
        static string ip_;
        //主动注册端口
        static UInt16 port_;
        //登陆设备用户名
        static string name_;
        //登陆设备密码
        static string password_;

        /// <summary>
        /// 断线回调通知lLoginID：当前设备登录ID,pchDVRIP：设备IP,nDVRPort：设备端口
        /// </summary>
        static fDisConnectCallBack disConnectCallBack_;

        /// <summary>
        /// 断线重连成功回调
        /// </summary>
        static fHaveReConnectCallBack haveReConnectCallBack_;

        /// <summary>
        /// 下载进度回调lPlayHandle：下载句柄,dwTotalSize：当前下载文件大小,dwDownLoadSize：已下载文件大小,dwUser：用户数据
        /// nDownLoadSize = -1 说明下载完成
        /// nDownLoadSize = -2 说明下载失败
        /// </summary>
        static fDownLoadPosCallBack downloadPosCallBack_;

        /// <summary>
        /// 下载数据回调
        /// </summary>
        static fDataCallBack downloadDataCallBack_;

        /// <summary>
        /// 设备信息
        /// </summary>
        static NET_DEVICEINFO_Ex deviceInfo_;

        /// <summary>
        /// Guards `Init` against running twice; `Destory` clears it so that `Init` can run again.
        /// </summary>
        static bool isInit_ = false;
        //回放进度值
        static int playBackProgressValue_ = 0;
        static NET_IN_PLAYBACK_BY_DATA_TYPE playBackData_;
        //登陆ID
        static nint loginID_ = IntPtr.Zero;

        //预览ID
        static nint realPlayID_ = IntPtr.Zero;
     
        //回放ID
        static nint playBackID_ = IntPtr.Zero;

        //智能订阅ID
        static nint intelliEventID_ = IntPtr.Zero;


        /// <summary>
        /// Init SDK and Register
        /// 初始化SDK和日志，并设置断线重连回调接口
        /// </summary>
        public static bool Init()
        {
            // A repeated `Init` while initialised returns false, the same result as a failure, and
            // changes nothing.
            if (isInit_)
            {
                return false;
            }

            try
            {
                //初始化netsdk实例前，先声明断线回调与断线重连回调的委托实例
                disConnectCallBack_ = new fDisConnectCallBack(DisConnectCallBack);
                // These delegates, like the disconnect delegate above, live in static fields so
                // the garbage collector keeps them while the SDK holds their function pointers.
                // `downloadPosCallBack_` is later handed to `PlayBackByTime`.
                haveReConnectCallBack_ = new fHaveReConnectCallBack(HaveReConnectCallBack);
                downloadPosCallBack_ = new fDownLoadPosCallBack(DownLoadPosCallBack);

                //初始化NetSDK
                isInit_ = NETClient.Init(disConnectCallBack_, IntPtr.Zero, null);
                if (!isInit_)
                {
                    // The SDK did not start, so there is nothing to clean up; `isInit_` stays
                    // false and `Init` may be retried.
                    MessageBox.Show(NETClient.GetLastError());
                    return false;
                }

                //打开log日志
                isInit_ = NETClient.LogOpen(new NET_LOG_SET_PRINT_INFO
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(NET_LOG_SET_PRINT_INFO))
                });
                // isInit_ is reused for the LogOpen result, so a log failure also leaves the SDK
                // marked as not initialised, and it is cleaned up to match.
                if (!isInit_)
                {
                    MessageBox.Show(NETClient.GetLastError());
                    NETClient.Cleanup();
                    return false;
                }

                //设置断线重连成功回调函数（能够在重连后自动登录，不用再设置，只会生效一次）
                NETClient.SetAutoReconnect(haveReConnectCallBack_, IntPtr.Zero);

                //设置登录超时时间和尝试次数（可选）
                NETClient.SetNetworkParam(new NET_PARAM()
                {
                    nWaittime = 10000,
                    nConnectTime = 5000
                });
            }
            catch (Exception ex)
            {
                // Cleanup runs whichever SDK call threw, and `isInit_` is reset so that a later
                // `Init` starts over.
                NETClient.Cleanup();
                MessageBox.Show(ex.Message);
                isInit_ = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 登录设备
        /// </summary>
        public static bool LoginDevice(string ip,string port,string name,string password)
        {
            try
            {
                // The ref argument starts from a fresh struct, so no data from an earlier login is
                // carried into this one.
                deviceInfo_ = new NET_DEVICEINFO_Ex();

                // `Convert.ToUInt16` throws on a port that is not a number or exceeds 65535 (e.g.
                // "70000"), and that exception lands in the catch below.
                loginID_ = NETClient.LoginWithHighLevelSecurity(ip, Convert.ToUInt16(port), name, password, EM_LOGIN_SPAC_CAP_TYPE.TCP, IntPtr.Zero, ref deviceInfo_);

                if (IntPtr.Zero == loginID_)
                {
                    MessageBox.Show(NETClient.GetLastError());
                    return false;
                }

                // Connection details are stored only after a successful login; a failed attempt
                // keeps those of the previous login.
                ip_ = ip;
                port_ =  Convert.ToUInt16(port);
                name_ = name;
                password_ = password;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 实时预览
        /// </summary>
        public static bool RealPlay(int nChannelID, nint hWnd)
        {
            //停止实时预览
            if (IntPtr.Zero != realPlayID_)
            {
                // The running live view is stopped before a new one starts, so only one live-view
                // handle is held at a time.
                NETClient.StopRealPlay(realPlayID_);
                realPlayID_ = IntPtr.Zero;
            }


            try
            {
                //开启实时预览
                realPlayID_ = NETClient.RealPlay(loginID_, nChannelID, hWnd);

                // A zero handle means the SDK refused. No message is shown here, so the caller
                // must read `GetLastError` itself.
                if (IntPtr.Zero == realPlayID_)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// 开始监听设备自主注册
        /// </summary>
        /// <returns></returns>
        public static bool StartListenAutoRegister()
        {
            return false;
        }

        /// <summary>
        /// 保存视频录像
        /// </summary>
        public static bool SaveReadData(string pchFileName)
        {
            // Records the stream of the current live view into the named file. With no live view
            // running, the handle passed is `IntPtr.Zero`.
            return NETClient.SaveRealData(realPlayID_, pchFileName);
        }


        /// <summary>
        /// 设备按时间回放录像
        /// </summary>
        public static bool PlayBack(nint hWnd, int idxChannel, DateTime startTime, DateTime endTime)
        {
            try
            {
                // Before playback the device's record stream type is set: the value 1 is written
                // into a four-byte unmanaged int, passed by pointer and freed straight after the
                // call.
                int nMode = 1;
                IntPtr ptrMode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
                Marshal.StructureToPtr(nMode, ptrMode, true);
                NETClient.SetDeviceMode(loginID_, EM_USEDEV_MODE.RECORD_STREAM_TYPE, ptrMode);
                Marshal.FreeHGlobal(ptrMode);

                //录像回放界面需要先停止预览
                // The playback takes the live view's window, so a running live view is stopped
                // first. A second call, while the playback runs, stops the playback.
                if (realPlayID_ != IntPtr.Zero)
                {
                    NETClient.StopRealPlay(realPlayID_);
                    realPlayID_ = IntPtr.Zero;
                }

                //开启按时间回放录像（边下边播）
                if (playBackID_ == IntPtr.Zero)
                {
                    //按时间回放方式
                    NET_IN_PLAY_BACK_BY_TIME_INFO stInParam = new NET_IN_PLAY_BACK_BY_TIME_INFO();
                    NET_OUT_PLAY_BACK_BY_TIME_INFO stOutParam = new NET_OUT_PLAY_BACK_BY_TIME_INFO();


                    //输入对象
                    stInParam.stStartTime = NET_TIME.FromDateTime(startTime);
                    stInParam.stStopTime = NET_TIME.FromDateTime(endTime);
                    // Playback video is drawn into this window.
                    stInParam.hWnd = hWnd;
                    stInParam.cbDownLoadPos = downloadPosCallBack_;//下载进度回调
                    // `loginID_` arrives as `dwUser` in `DownLoadPosCallBack`. That callback
                    // ignores it and matches the playback on `lPlayHandle` instead.
                    stInParam.dwPosUser = loginID_;//下载进度回调用户数据
                    stInParam.fDownLoadDataCallBack = null;//下载数据回调
                    stInParam.dwDataUser = IntPtr.Zero;//下载数据回调用户数据
                    stInParam.nPlayDirection = 0;
                    stInParam.nWaittime = 3000;
                    //输出对象
                    playBackID_ = NETClient.PlayBackByTime(loginID_, idxChannel, stInParam, ref stOutParam);
                    // On failure the message shows the zero handle rather than the SDK error; on
                    // success it shows the new handle's value.
                    if (IntPtr.Zero == playBackID_)
                    {
                        MessageBox.Show("error: " + playBackID_);
                        return false;
                    }
                    else
                    {
                        MessageBox.Show(playBackID_.ToString());
                    }
                }
                else//下载录像状态
                {
                    // Reached when a playback is already running. This call ends it and returns
                    // true without starting another, so the window, channel and times passed are
                    // not used.
                    NETClient.PlayBackControl(playBackID_, PlayBackType.Stop);
                    playBackID_ = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 注销登录
        /// </summary>
        public static bool LogoutDevice()
        {
            // If the SDK refuses the logout, `loginID_` keeps its value and a later call can try
            // again.
            if (!NETClient.Logout(loginID_))
            {
                return false;
            }

            loginID_ = IntPtr.Zero;
            return true;
        }

        public static string SavePictureToFile(byte[] picBuffer)
        {
            // Files go into a Save folder under the application's base directory, and the folder
            // is created on first use.
            string fileFolder = AppDomain.CurrentDomain.BaseDirectory + "Save\\";

            if (!Directory.Exists(fileFolder))
            {
                Directory.CreateDirectory(fileFolder);
            }

            // The name carries only the time of day down to ten-thousandths of a second, e.g.
            // 14-03-27-1234.jpg. Two pictures saved within the same tick share one file name, and
            // an older file under the name is replaced whole.
            string fileName = DateTime.Now.ToString("HH-mm-ss-ffff") + ".jpg";

            using (FileStream fs = new FileStream(fileFolder + "\\" + fileName, FileMode.Create))
            {
                // The whole buffer is written, so an empty array gives an empty file. Nothing here
                // catches, so I/O errors reach the caller.
                fs.Write(picBuffer, 0, picBuffer.Length);
                fs.Flush();
            }
            // The path written, with this system's separator, so that readers outside System.IO
            // (Image.FromFile) find it too.
            return (fileFolder + "\\" + fileName).Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// 释放SDK及相关资源
        /// </summary>
        public static void Destory()
        {
            // Logs out while the SDK is still initialised. The result is ignored, so Cleanup runs
            // even if the logout fails.
            LogoutDevice();

            NETClient.Cleanup();
            isInit_ = false;
        }

        /// <summary>
        /// 断线回调通知lLoginID：当前设备登录ID,pchDVRIP：设备IP,nDVRPort：设备端口
        /// </summary>
        static void DisConnectCallBack(nint lLoginID, nint pchDVRIP, int nDVRPort, nint dwUser)
        {
            // Reports only the login handle; the IP pointer, port and user data are not read.
            MessageBox.Show(string.Format("LoginID={0} disconnected!(连接已断开！)", lLoginID));
        }

        /// <summary>
        /// 断线重连成功回调
        /// </summary>
        static void HaveReConnectCallBack(nint lLoginID, nint pchDVRIP, int nDVRPort, nint dwUser)
        {
            // Only reports the reconnection; `loginID_` is not changed here.
            MessageBox.Show(string.Format("LoginID={0} reconnected!(连接已恢复！)", lLoginID));
        }

        /// <summary>
        /// 下载进度回调lPlayHandle：下载句柄,dwTotalSize：当前下载文件大小,dwDownLoadSize：已下载文件大小,dwUser：用户数据
        /// </summary>
        static void DownLoadPosCallBack(nint lPlayHandle, uint dwTotalSize, uint dwDownLoadSize, nint dwUser)
        {
            System.Console.WriteLine("download pos call back");
            // Progress for any other handle is ignored; only the playback started by `PlayBack`
            // updates the value.
            if (lPlayHandle == playBackID_)
            {
                //dwDownLoadSize = -1 说明下载完成
                if (0xFFFFFFFF == dwDownLoadSize)
                {
                    // 0xFFFFFFFF is -1 read as uint, the completion marker, so progress jumps to
                    // 100.
                    playBackProgressValue_ = 100;
                    MessageBox.Show("Download completed");
                }
                //dwDownLoadSize = -2 说明下载失败
                else if (0xFFFFFFFE == dwDownLoadSize)
                {
                    // 0xFFFFFFFE is -2 read as uint, the failure marker, so progress falls back to
                    // 0.
                    playBackProgressValue_ = 0;
                    MessageBox.Show("Download failed");
                }
                else
                {
                    // Integer percent computed in uint before the cast, e.g. 2,500,000 of
                    // 10,000,000 gives 250,000,000 / 10,000,000 = 25.
                    playBackProgressValue_ = (int)(dwDownLoadSize * 100 / dwTotalSize);
                }
            }
            // Printed on every call, including calls for other handles, which print the last
            // stored value.
            System.Console.WriteLine(playBackProgressValue_);
        }


        public static bool AttachIntelligentEventAll(int nChannel, fAnalyzerDataCallBack cbAnalyzerData)
        {
            // Only one subscription is held. A second attach while one is active returns false and
            // leaves the first in place.
            if (intelliEventID_ == IntPtr.Zero)
            {
                // Subscribes every event type, and events go to `cbAnalyzerData`. Only the SDK
                // holds that delegate, so the caller must keep it referenced while subscribed.
                intelliEventID_ = NETClient.RealLoadPicture(loginID_, nChannel, (uint)EM_EVENT_IVS_TYPE.ALL, true, cbAnalyzerData, IntPtr.Zero, IntPtr.Zero);
                if (IntPtr.Zero != intelliEventID_)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool DetachIntelligentEventAll()
        {
            bool bRet = false;
            if (IntPtr.Zero != intelliEventID_)
            {
                // The handle is cleared only when the SDK confirms the stop; otherwise it is kept
                // for a retry. With no subscription the result is false.
                bRet = NETClient.StopLoadPic(intelliEventID_);
                if (bRet)
                {
                    intelliEventID_ = IntPtr.Zero;
                }
            }

            return bRet;
        }

        public static string GetLastError()
        {
            return NETClient.GetLastError();
        }
        public static void ShowLastError()
        {
            MessageBox.Show(NETClient.GetLastError());
        }
        /// <summary>
        /// Appends the SDK's last error to the text on a new line.
        /// </summary>
        public static void ShowWithLastError(string strText)
        {
            MessageBox.Show(strText + "\n NetSDK error message: " + NETClient.GetLastError());
        }


        /// <summary>
        /// 将结构体对象复制到内存块中
        /// </summary>
        /// <param name="info">结构体对象</param>
        /// <param name="pData">内存块</param>
        public static void StructToIntPtr(Object info, nint pData)
        {
            try
            {
                // With false, whatever `pData` points to is overwritten without being freed first,
                // so the block must hold at least the structure's unmanaged size. Errors are
                // shown, not rethrown, so the caller gets no failure signal.
                Marshal.StructureToPtr(info, pData, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 将结构体对象拷贝到指针中
        /// </summary>
        /// <param name="info">结构体实例</param>
        /// <param name="type">结构体类型</param>
        public static nint StructToIntPtr(Object info, Type type)
        {
            nint pData = IntPtr.Zero;

            // Reference types get `IntPtr.Zero` without any allocation, the same result as a
            // failed copy.
            if (!type.IsValueType)
            {
                return pData;
            }

            try
            {
                // The caller owns the new block and must release it with `Free`. On an exception
                // it is freed here and zero is returned.
                pData = Marshal.AllocHGlobal(Marshal.SizeOf(type));
                Marshal.StructureToPtr(info, pData, false);
            }
            catch (Exception ex)
            {
                if (IntPtr.Zero != pData)
                {
                    Marshal.FreeHGlobal(pData);
                    pData = IntPtr.Zero;
                }
                MessageBox.Show(ex.ToString());
            }


            return pData;
        }

        /// <summary>
        /// 将结构体对象拷贝到指针中
        /// </summary>
        /// <param name="stInfo">结构体实例</param>
        public static nint StructToIntPtr<T>(ref T stInfo)
        {
            // `stInfo` is only read, not changed; the type comes from `T`, so the same
            // zero-for-reference-types rule applies.
            Type type = typeof(T);
            nint pData = IntPtr.Zero;

            if (!type.IsValueType)
            {
                return pData;
            }

            try
            {
                pData = Marshal.AllocHGlobal(Marshal.SizeOf(type));
                Marshal.StructureToPtr(stInfo, pData, false);
            }
            catch (Exception ex)
            {
                if (IntPtr.Zero != pData)
                {
                    Marshal.FreeHGlobal(pData);
                    pData = IntPtr.Zero;
                }
                MessageBox.Show(ex.ToString());
            }


            return pData;
        }

        /// <summary>
        /// 将指针内容复制到结构体对象中
        /// </summary>
        /// <param name="pInfo">内存块</param>
        /// <param name="stInfo">结构体对象</param>
        public static bool IntPtrToStruct<T>(nint pInfo, ref T stInfo)
        {
            // Returns false for reference types and leaves `stInfo` untouched.
            if (!typeof(T).IsValueType)
            {
                return false;
            }

            try
            {
                // Reads `Marshal.SizeOf(T)` bytes from `pInfo` into a new value; the block itself
                // is not freed.
                stInfo = (T)Marshal.PtrToStructure(pInfo, typeof(T));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将指针内容复制到结构体对象中
        /// </summary>
        /// <param name="pInfo">内存块</param>
        /// <param name="type">结构体对象类型</param>
        public static object IntPtrToStruct(nint pInfo, Type type)
        {
            // Null comes back both for reference types and for a failed copy, so the two cases
            // look the same to the caller.
            if (!type.IsValueType)
            {
                return null;
            }

            object objInfo = null;

            try
            {
                objInfo = Marshal.PtrToStructure(pInfo, type);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }

            return objInfo;
        }

        /// <summary>
        /// 分配内存
        /// </summary>
        /// <param name="pData">内存</param>
        /// <param name="nDataLen">长度</param>
        public static void Allocate(ref nint pData, int nDataLen)
        {
            try
            {
                // If allocation fails, `pData` keeps its previous value and the exception is only
                // shown.
                pData = Marshal.AllocHGlobal(nDataLen);
            }
            catch (OutOfMemoryException ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 分配内存
        /// </summary>
        /// <param name="nDataLen">长度</param>
        public static nint Allocate(int nDataLen)
        {
            nint pData = IntPtr.Zero;

            try
            {
                // Out of memory leaves `pData` at zero, so a zero result means nothing was
                // allocated.
                pData = Marshal.AllocHGlobal(nDataLen);
            }
            catch (OutOfMemoryException ex)
            {
                MessageBox.Show(ex.ToString());

                if (IntPtr.Zero != pData)
                {
                    Marshal.FreeHGlobal(pData);
                    pData = IntPtr.Zero;
                }
            }

            return pData;
        }

        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="pData">内存</param>
        public static void Free(nint pData)
        {
            // Zero is skipped, so a block that was never allocated can be passed. The caller's
            // variable is not reset, so each block must be passed only once.
            if (IntPtr.Zero == pData)
            {
                return;
            }

            Marshal.FreeHGlobal(pData);
        }

        /// <summary>
        /// 取结构体大小
        /// </summary>
        /// <param name="type">结构体</param>
        public static uint GetDwSize(Type type)
        {
            // Unmanaged size of the type, the value SDK structures expect in their `dwSize` field,
            // as with the log settings in `Init`.
            return (uint)Marshal.SizeOf(type);
        }

        /// <summary>
        /// 取结构体大小
        /// </summary>
        /// <param name="info">结构体</param>
        public static uint GetDwSize<T>(ref T info)
        {
            // `info` only fixes `T`; its value is never read.
            return (uint)Marshal.SizeOf(typeof(T));
        }

    }
}
