/*
 * Simulates a client device on a TscDevice connection: it logs in to a server, answers the
 * server's queries, places and accepts calls, and exchanges data. Control runs from SCD_LogIn's
 * asynchronous connect to SCD_dev_OnConnected, which sends the login request, and then to
 * SCD_dev_OnLoginRSP, which records the login and starts the keep-alive timer. Two flags in opt,
 * login and open call, are shared by the public methods and the event handlers and decide what may
 * be sent. The SCD_Set* switches withhold or change single replies. Received data and call state
 * changes leave through events.
 */
using EBC;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using TSC3;
using TSC3.Device;
using TSC3.File;
using xSocket;

namespace SimSClient
{
    public class SimSClientDev : MUCCfgMsgHandler.DataQueue
    {
        public delegate void LogDelegate(string Msg);

        public delegate void ReceiveDataWriteDelegate(string Msg, Byte[] buff, int counter, TscDevice device);
        public event LogDelegate Log;
        /// <summary>
        /// Needs a subscriber before any data arrives, because SCD_ReceiveDataWrite throws when it
        /// is null.
        /// </summary>
        public event ReceiveDataWriteDelegate ReceiveDataWrite;
        // The call's state, reported to MessageHandler as SimSClientDevIPT reports it.
        public event SimSClientDevIPT.IPTClientOpenResponseDelegate IPTClientOpenResponse;
        /// <summary>
        /// Raised from SCD_dev_OnTERMRQU when the far side ends the call, after the local call
        /// state has already been cleared.
        /// </summary>
        public event SimSClientDevIPT.IPTClientCloseRequestDelegate IPTClientCloseRequest;
        /// <summary>
        /// Raised by SCD_DisconnectRequest with a fixed response of 1 as soon as its TERMRQU is
        /// sent.
        /// </summary>
        public event SimSClientDevIPT.IPTClientCloseResponseDelegate IPTClientCloseResponse;

        /// <summary>
        /// The single connection this object drives; the constructor subscribes the handlers below
        /// to its events.
        /// </summary>
        private TscDevice device_ref;
        private String ip = "";
        private int port = 0;
        /// <summary>
        /// Sent unchanged in every FWVERRSP.
        /// </summary>
        private String sFWVersion = "SimClient-1-0";
        private String user = "";
        private String pwd = "";
        /// <summary>
        /// Stored by SCD_LogIn and sent in DEVIDRSP both on request and, with bEarlyDevID, right
        /// after the login request.
        /// </summary>
        private string deviceID = "";
        /// <summary>
        /// Shared state: bLogInStatus is set by a successful login response and bConnectStatus
        /// tracks an open call. Both are cleared on close, logout and failed login, and the send
        /// methods check them before sending.
        /// </summary>
        public Options opt;
        /// <summary>
        /// Behaviour switches, written only through the SCD_Set* methods. The Disabled and No…Rsp
        /// flags withhold a reply when true, bEarlyDevID adds a DEVIDRSP right after the login
        /// request, and bCPS_Mode swaps in the CPS login message.
        /// </summary>
        bool bWDTDisabled = false;
        bool bDevIdRespDisabled = false;
        bool bIpStatRespDisabled = false;
        bool bEarlyDevID = false;
        bool bCPS_Mode = false;
        bool bNoTermRsp = false;
        bool bNoFWRsp = false;
        bool bNoPVRsp = false;

        /// <summary>
        /// Starts true, so incoming calls are accepted until SCD_SetCS_accept(false) is called.
        /// </summary>
        bool bCS_accept = true;

        /// <summary>
        /// Keep-alive timer; with no SynchronizingObject its Elapsed handler WDTSendTimer runs on a
        /// thread-pool thread.
        /// </summary>
        private System.Timers.Timer WDTSendTimerObj;

        /// <summary>
        /// Builds the keep-alive timer in a stopped state, clears both opt flags and subscribes one
        /// handler to each TscDevice event it reacts to. No connection is made until SCD_LogIn.
        /// </summary>
        public SimSClientDev() : base("Lan")
        {
            WDTSendTimerObj = new System.Timers.Timer();
            WDTSendTimerObj.Elapsed += new ElapsedEventHandler(this.WDTSendTimer);
            WDTSendTimerObj.AutoReset = true;
            WDTSendTimerObj.Enabled = true;
            WDTSendTimerObj.Interval = 100000;
            // Stop() undoes the Enabled = true above, so no keep-alive fires before login;
            // SCD_dev_OnLoginRSP sets the real interval before it calls Start().
            WDTSendTimerObj.Stop();

            opt = new Options();
            opt.bConnectStatus = false;
            opt.bLogInStatus = false;

            device_ref = new TscDevice();
            device_ref.OnConnected += new TscDevice.OnConnectDelegate(SCD_dev_OnConnected);
            device_ref.OnClosed += new TscDevice.OnCloseDelegate(SCD_dev_OnClosed);

            device_ref.OnLoginRSP += new TscDevice.OnLoginRSPDelegate(SCD_dev_OnLoginRSP);
            device_ref.OnDEVIDRQU += new TscDevice.OnDEVIDRQU_Delegate(SCD_dev_OnDEVIDRQU);
            device_ref.OnFWVERRQU += new TscDevice.OnFWVERRQU_Delegate(SCD_dev_OnFWVERRQU);
            device_ref.OnPVERRQU += new TscDevice.OnPVERRQU_Delegate(SCD_dev_OnPVERRQU);
            device_ref.OnIPSTATRQU += new TscDevice.OnIPSTATRQU_Delegate(SCD_dev_OnIPSTATRQU);
            device_ref.OnCONNRSP += new TscDevice.OnCONNRSP_Delegate(SCD_dev_OnCONNRSP);
            device_ref.OnCONNRQU += new TscDevice.OnCONNRQU_Delegate(SCD_dev_OnCONNRQU);
            device_ref.OnData += new TscDevice.OnDataDelegate(SCD_dev_OnData);
            device_ref.OnTERMRQU += new TscDevice.OnTERMRQU_Delegate(SCD_dev_OnTERMRQU);
        }

        /// <summary>
        /// Prefixes each message with "TSC:" and drops it when no Log handler is attached; the
        /// return value is always true.
        /// </summary>
        private bool SCD_Log(String Msg)
        {
            if (Log != null)
            {
                Log("TSC:" + Msg );
            }
            return (true);
        }

        /// <summary>
        /// Forwards received data to ReceiveDataWrite. With no subscriber it throws, and because
        /// SCD_dev_OnData calls it from the device's data event, the exception is raised inside
        /// that callback.
        /// </summary>
        private bool SCD_ReceiveDataWrite(String Msg, byte[] buff, int count, TscDevice device)
        {
            if (ReceiveDataWrite != null)
            {
                ReceiveDataWrite(Msg, buff, count, device);
            }
            else
            {
                throw new Exception("The method Log or operation is not implemented.");
            }
            return (true);
        }

        /// <summary>
        /// Stores the credentials and device ID, then starts an asynchronous connect and returns
        /// before the socket is open. It returns false when a login is already recorded, but it
        /// starts the connect in either case. The rest happens in callbacks: SCD_dev_OnConnected
        /// sends the login request and SCD_dev_OnLoginRSP sets opt.bLogInStatus.
        /// </summary>
        public bool SCD_LogIn(string ip_, int port_, string user_, string pwd_, string devid_)
        {
            bool bConnected = true;
            bool bResult = false;
            // 0: Initialize
            ip = ip_;
            port = port_;
            user = user_;
            pwd = pwd_;
            deviceID = devid_;

            if (bConnected == opt.bLogInStatus)
            {
                //ERROR--- already done---
                SCD_Log("SCD_LogIn:Error:AlreadyDone");
                bResult = false;
            }
            else
            {
                bResult = true;
            }

            SCD_Log("SCD_LogIn:Server-IP:" + ip_ + "Port:" + port_ +"User:" + user_ + "Pass:***" + "ID:" + devid_);
            device_ref.device_properties.devicename = user;
            device_ref.device_properties.devicepwd = pwd;
            // Clearing both low-level flags drops any call state left from an earlier session
            // before the new connect.
            device_ref.device_status.LL.connected = false;
            device_ref.device_status.LL.connect_inProgress = false;
            // Now connect to server
            SCD_Log("SCD_Start:BeginConnection");
            // IPAddress.Parse accepts only a literal IPv4 or IPv6 address; a host name makes it
            // throw FormatException before any connect is tried.
            device_ref.BeginConnect(IPAddress.Parse(ip), port);
            SCD_Log("SCD_Start:Connection:Done");
            SCD_Log("SCD_Start:Waiting:For:Connect...");
            return (bResult);
        }

        /// <summary>
        /// Returns whether a call was open when it was called, not whether the logout worked. The
        /// timer is stopped first so no keep-alive follows the LOGOUTRQU. The thread then blocks
        /// for 1.5 s before the socket is closed, and both opt flags are cleared in every case.
        /// </summary>
        public bool SCD_LogOutAndClose()
        {
            bool bConnected = true;
            bool bResult = false;
            SCD_Log("SCD_Close:Close:Request:LogOut and Close");
            if (bConnected == opt.bConnectStatus)
            {
                bResult = true;
            }
            else
            {
                bResult = false;
            }
            WDTSendTimerObj.Stop();
            SCD_Log("Send:LogOut");
            TscDeviceMsg_LOGOUTRQU logoutrqu = new TscDeviceMsg_LOGOUTRQU();
            device_ref.SendMsg(logoutrqu);
            Thread.Sleep(1500);
            SCD_Log("Close:Socket");
            device_ref.device_status.LL.connected = false;
            device_ref.Close();
            opt.bLogInStatus = false;
            opt.bConnectStatus = false;
            return (bResult);
        }

        // Signal a connection Request
        public bool SCD_ConnectRequest(string clientName, string sNumberToCall)
        {
            // Refuses while a call is open. Otherwise it sends CONNRQU and returns true at once;
            // opt.bConnectStatus becomes true only when SCD_dev_OnCONNRSP receives response 1.
            // Login status is not checked here.
            bool bConnected = true;
            bool bResult = false;

            if (bConnected == opt.bConnectStatus)
            {
                SCD_Log("SCD_ConnectRequest:Error:AlreadyConnected");
                bResult = false;
                return (bResult);
            }
            else
            {
                SCD_Log("SCD_ConnectRequest:Calling:" + sNumberToCall);

                TscDeviceMsg_CONNRQU conn = new TscDeviceMsg_CONNRQU();

                conn.PhoneNumber = sNumberToCall;
                conn.ClientsServerID = clientName;

                device_ref.SendMsg(conn);
                bResult = true;
            }
            return (bResult);
        }
        /// <summary>
        /// Base-class send hook: data handed to it goes out through SCD_SendData, which sends
        /// nothing while no call is open.
        /// </summary>
        public override void OnSendData(byte[] DataBuffer, int len)
        {
            SCD_SendData(DataBuffer, len);
        }

        public override void OnPushData(byte[] DataBuffer, int len, string channelNumber, string sourceID, string status, string blockNumber, string pathToFileToSend)
        {

        }
        /// <summary>
        /// Sends only while opt.bConnectStatus is true; otherwise nothing is sent and false is
        /// returned.
        /// </summary>
        public bool SCD_SendData(byte[] baDataBuffer, int iLen)
        {
            bool bConnected = true;
            bool bResult = false;

            SCD_Log("SCD_SendData:Len:" + iLen + "Data:" +baDataBuffer);
            if (bConnected == opt.bConnectStatus)
            {
                device_ref.SendData(baDataBuffer, iLen);
                bResult = true;
            }
            else
            {
                SCD_Log("SCD_SendData:false:NotConnected");
                bResult = false;
            }
            return (bResult);
        }

        /// <summary>
        /// Sends one keep-alive on demand. Unlike WDTSendTimer it ignores bWDTDisabled and checks
        /// only the login flag.
        /// </summary>
        public bool SCD_SendWDT()
        {
            bool bLoggedInToSC = true;
            bool bResult = false;

            if (bLoggedInToSC == opt.bLogInStatus)
            {
                SCD_Log("SCD_SendWDT:->");
                TscDeviceMsg_WDT wdt = new TscDeviceMsg_WDT();
                device_ref.SendMsg(wdt);
                bResult = true;
            }
            else
            {
                SCD_Log("SCD_SendWDT:Error:Not Logged In");
                bResult = false;
            }
            return (bResult);
        }

        /// <summary>
        /// Passing true disables the timer's keep-alives. WDTSendTimer reads the flag on every
        /// tick, so the change takes effect without restarting the timer.
        /// </summary>
        public void SCD_SetWDTState(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bWDTDisabled = true;
            }
            else
            {
                bWDTDisabled = false;
            }
        }

        /// <summary>
        /// true stops SCD_dev_OnDEVIDRQU from answering; SCD_SendDevIdRsp and the early DevID send
        /// are not affected.
        /// </summary>
        public void SCD_SetDevIdRespState(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bDevIdRespDisabled = true;
            }
            else
            {
                bDevIdRespDisabled = false;
            }
        }

        /// <summary>
        /// true stops SCD_dev_OnIPSTATRQU from answering.
        /// </summary>
        public void SCD_SetIpStatRespState(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bIpStatRespDisabled = true;
            }
            else
            {
                bIpStatRespDisabled = false;
            }
        }

        /// <summary>
        /// true makes SCD_dev_OnConnected send a DEVIDRSP right after the login request, without
        /// waiting for a DEVIDRQU. It is read only when the socket connects, so it must be set
        /// before SCD_LogIn.
        /// </summary>
        public void SCD_SetEarlyDevID(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bEarlyDevID = true;
            }
            else
            {
                bEarlyDevID = false;
            }
        }

        /// <summary>
        /// Chooses the login message: true sends TscDeviceMsg_LOGINRQU_CPS instead of
        /// TscDeviceMsg_LOGINRQU. Like bEarlyDevID, it is read only when the socket connects.
        /// </summary>
        public void SCD_SetCPS_Mode(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bCPS_Mode = true;
            }
            else
            {
                bCPS_Mode = false;
            }
        }

        /// <summary>
        /// false leaves an incoming CONNRQU unanswered while idle; while a call is open, the busy
        /// reply is still sent.
        /// </summary>
        public void SCD_SetCS_accept(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bCS_accept = true;
            }
            else
            {
                bCS_accept = false;
            }
        }

        /// <summary>
        /// true leaves a TERMRQU unanswered, but the call state is still cleared and
        /// IPTClientCloseRequest is still raised.
        /// </summary>
        public void SCD_SetNoTermrsp(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bNoTermRsp = true;
            }
            else
            {
                bNoTermRsp = false;
            }
        }

        /// <summary>
        /// true withholds FWVERRSP.
        /// </summary>
        public void SCD_SetNoFWRsp(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bNoFWRsp = true;
            }
            else
            {
                bNoFWRsp = false;
            }
        }

        /// <summary>
        /// true withholds PVERRSP.
        /// </summary>
        public void SCD_SetNoPVRsp(bool bState)
        {
            bool eState = true;
            if (bState == eState)
            {
                bNoPVRsp = true;
            }
            else
            {
                bNoPVRsp = false;
            }
        }

        /// <summary>
        /// Runs once per Interval while the timer is started. When bWDTDisabled is true it returns
        /// before sending; otherwise a WDT goes out only while logged in. The timer keeps running
        /// in both cases, so re-enabling takes effect on the next tick.
        /// </summary>
        public void WDTSendTimer(Object source, ElapsedEventArgs e)
        {
            bool bLoggedInToSC = true;
            SCD_Log("WDTSendTimer:Expired");

            if (bWDTDisabled == bLoggedInToSC)
            {
                return;
            }
            if (bLoggedInToSC == opt.bLogInStatus)
            {
                SCD_Log("WDTSendTimer:->");
                TscDeviceMsg_WDT wdt = new TscDeviceMsg_WDT();
                device_ref.SendMsg(wdt);
            }
            else
            {
                SCD_Log("WDTSendTimer:Error:NotLogedIn");
            }
        }

        /// <summary>
        /// Second step of a login started by SCD_LogIn. On a failed connect it only logs: the opt
        /// flags stay false and no retry is made.
        /// </summary>
        private void SCD_dev_OnConnected(TscDevice device, bool success)
        {
            bool eState = true;
            SCD_Log("SCD_dev_OnConnected:");

            if (!success)
            {
                SCD_Log("Socket:Connection:Error");
                return;
            }
            SCD_Log("Socket:Connection:Success:<-");
            SCD_Log("Send Login:User=" + device.device_properties.devicename + " pwd=***");
            // bCPS_Mode picks the login message variant; both carry the same user and password.
            if (!bCPS_Mode)
            {
                TscDeviceMsg_LOGINRQU msg = new TscDeviceMsg_LOGINRQU();
                SCD_Log("TscDeviceMsg_LOGINRQU->");
                msg.User = user;
                msg.Password = pwd;
                device.SendLoginRequestMsg(msg);
                SCD_Log("device.SendLoginRequestMsg");
            }
            else
            {
                TscDeviceMsg_LOGINRQU_CPS msg = new TscDeviceMsg_LOGINRQU_CPS();
                SCD_Log("CPS TscDeviceMsg_LOGINRQU->");
                msg.User = user;
                msg.Password = pwd;
                device.SendLoginRequestMsg(msg);
                SCD_Log("device.SendLoginRequestMsg");
            }
            // With bEarlyDevID set, the DEVIDRSP follows the login request straight away, before
            // any LoginRSP has arrived.
            if (eState == bEarlyDevID)
            {
                SCD_Log("send DevIDRsp");
                TscDeviceMsg_DEVIDRSP msg = new TscDeviceMsg_DEVIDRSP();
                msg.DeviceID = deviceID;
                device.SendMsg(msg);
            }
            return;
        }

        /// <summary>
        /// Stops keep-alives and clears both flags, so every send method refuses afterwards. The 1
        /// s sleep blocks the thread that raised the close event.
        /// </summary>
        private void SCD_dev_OnClosed(TscDevice device)
        {
            SCD_Log("SCD_dev_OnClosed");
            SCD_Log("device " + device.device_properties.devicename + " closed");
            WDTSendTimerObj.Stop();
            opt.bLogInStatus = false;
            opt.bConnectStatus = false;
            Thread.Sleep(1000);
        }

        /// <summary>
        /// SuccessFlag 0 means success; any other value clears both flags and leaves the keep-alive
        /// timer as it was.
        /// </summary>
        private void SCD_dev_OnLoginRSP(TscDevice device, int SuccessFlag, int wdt)
        {
            SCD_Log("SCD_dev_OnLoginRSP");
            SCD_Log("Received LoginRSP  SuccessFlag:" + SuccessFlag + " wdt:" + wdt + ":DeviceName:" + device.device_properties.devicename);
            if (SuccessFlag == 0)
            {
                SCD_Log("LogIn:Successful:WDT:" + wdt);
                // The server's wdt value is in minutes, so a reply of 5 gives 5 * 60 * 1000 =
                // 300000 ms between keep-alives. A wdt of 0 starts no keep-alive, and one beyond
                // the timer's range keeps the longest interval it takes.
                if (wdt > 0)
                {
                    WDTSendTimerObj.Interval = Math.Min(wdt * 60 * 1000.0, int.MaxValue);
                    WDTSendTimerObj.Start();
                }
                opt.bLogInStatus = true;
            }
            else
            {
                SCD_Log("LogIn:Error");
                opt.bLogInStatus = false;
                opt.bConnectStatus = false;
            }
        }

        /// <summary>
        /// Answers with the deviceID stored by SCD_LogIn unless bDevIdRespDisabled is set.
        /// </summary>
        private void SCD_dev_OnDEVIDRQU(TscDevice device)
        {
            SCD_Log("SCD_dev_OnDEVIDRQU");
            SCD_Log("Received Device ID Request for:" + device.device_properties.devicename);
            if (!bDevIdRespDisabled)
            {
                TscDeviceMsg_DEVIDRSP devid_rsp = new TscDeviceMsg_DEVIDRSP();
                devid_rsp.DeviceID = deviceID;
                device.SendMsg(devid_rsp);
                SCD_Log("Send:Device-ID:Response:" + deviceID);
            }
            else
            {
                SCD_Log("DISABLED:Device-ID:Response");
            }
        }
        private void SCD_dev_OnFWVERRQU(TscDevice device)
        {
            SCD_Log("SCD_dev_OnFWVERRQU");
            SCD_Log("Received:FWVERRQU for:" + device.device_properties.devicename);
            if (!bNoFWRsp)
            {
                SCD_Log("Send:FW-Version Response->:" + sFWVersion);
                TscDeviceMsg_FWVERRSP msg = new TscDeviceMsg_FWVERRSP();
                msg.version = sFWVersion;
                device.SendMsg(msg);
            }
            else
            {
                SCD_Log("FWRSP DISABLED");
            }
        }

        /// <summary>
        /// Replies with all four RX/TX counter fields fixed at 0 unless bIpStatRespDisabled is set.
        /// </summary>
        private void SCD_dev_OnIPSTATRQU(TscDevice device)
        {
            SCD_Log("SCD_dev_OnIPSTATRQU");
            SCD_Log("received IPSTATRQU for " + device.device_properties.devicename);
            if (!bIpStatRespDisabled)
            {
                SCD_Log("Send: IPSTAT Response");
                TscDeviceMsg_IPSTATRSP msg = new TscDeviceMsg_IPSTATRSP();
                msg.IP_RX_LB.val = 0;
                msg.IP_RX_HB.val = 0;
                msg.IP_TX_LB.val = 0;
                msg.IP_TX_HB.val = 0;
                device.SendMsg(msg);
            }
            else
            {
                SCD_Log("IPSTAT Response DISABLED");
            }
        }

        /// <summary>
        /// Answers with a fixed protocol version of 2 unless bNoPVRsp is set; the request line goes
        /// to the console, not to Log.
        /// </summary>
        private void SCD_dev_OnPVERRQU(TscDevice device)
        {
            SCD_Log("SCD_dev_OnPVERRQU");
            Console.WriteLine("received PVERRQU     for " + device.device_properties.devicename);
            if (!bNoPVRsp)
            {
                SCD_Log("Send:Prot-Version Response->: 2");
                TscDeviceMsg_PVERRSP msg = new TscDeviceMsg_PVERRSP();
                msg.version.val = 2;
                device.SendMsg(msg);
            }
            else
            {
                SCD_Log("PVRSP DISABLED");
            }
        }

        private void SCD_dev_OnWatchdogTimeout(TscDevice device)
        {
            SCD_Log("SCD_dev_OnWatchdogTimeout");
            if ((opt.WDT_enabled) &&
                ((opt.StopWDT_after_X_times && (opt.status.WDT_count <= opt.W_X)) ||
                !opt.StopWDT_after_X_times))
            {
                Console.WriteLine("send Watchdog from " + device.device_properties.devicename);
                TscDeviceMsg_WDT wdt = new TscDeviceMsg_WDT();
                device.SendMsg(wdt);
                opt.status.WDT_count++;

                device.startWDT_Timer();
            }
        }


        /// <summary>
        /// Response 1 marks the call as connected in both opt and the device status; any other
        /// value clears both. IPTClientOpenResponse gets the raw response either way, so its
        /// subscribers also see refusals.
        /// </summary>
        private void SCD_dev_OnCONNRSP(TscDevice device, int response)
        {
            SCD_Log("SCD_dev_OnCONNRSP:Received:CONNRSP for:" + device.device_properties.devicename + "Response:" + response );
            device.device_status.LL.connect_inProgress = false;
            if (response == 1)
            {
                SCD_Log("Connect:Response:CONNECT");
                if (device.device_status.LL.connected == true)
                    SCD_Log("ERROR was already connected");
                opt.bConnectStatus = true;
                device.device_status.LL.connected = true;
            }
            else
            {
                SCD_Log("Connect:Response:?");
                opt.bConnectStatus = false;
                device.device_status.LL.connected = false;
            }
            if (IPTClientOpenResponse != null)
            {
                IPTClientOpenResponse(device.device_properties.devicename, device.getClientConnectTo(), response);
            }
        }

        /// <summary>
        /// Answers an incoming call with response 2, logged as BUSY, while a call is open. When
        /// idle with bCS_accept true it sends response 1 and marks the call connected. When idle
        /// with bCS_accept false it sends no reply. The status lines after that are logged in every
        /// case.
        /// </summary>
        private void SCD_dev_OnCONNRQU(TscDevice device, string PhoneNumber)
        {
            SCD_Log("SCD_dev_OnCONNRQU:Number:" + PhoneNumber + ":Received:CONNRQU:for:" + device.device_properties.devicename );
            SCD_Log("Connect:Request:<-" );
            if (device.device_status.LL.connected == true)
            {
                SCD_Log("was already CONNECTED ==> BUSY");
                TscDeviceMsg_CONNRSP msg = new TscDeviceMsg_CONNRSP();
                msg.response.val = 2;
                device.SendMsg(msg);
            }
            else
            {
                if (bCS_accept)
                {
                    SCD_Log("CONNECT request ==> OK");
                    TscDeviceMsg_CONNRSP msg = new TscDeviceMsg_CONNRSP();
                    msg.response.val = 1;
                    device.SendMsg(msg);
                    opt.bConnectStatus = true;
                    device.device_status.LL.connected = true;
                }
                else
                {
                    SCD_Log("CONNECT request ==> OK, BUT not accepted (see checkbox)");
                }
            }
            if (device.device_status.LL.connected == false)
            {
                SCD_Log("device.device_status.LL.connected == false");
            }
            else
            {
                SCD_Log("device.device_status.LL.connected == true");
            }

            if (device.device_status.CS.connected == false)
            {
                SCD_Log("device.device_status.CS.connected == false");
            }
            else
            {
                SCD_Log("device.device_status.CS.connected == true");
            }
        }

        /// <summary>
        /// Builds a string by casting each of the first count bytes to a char, so each byte becomes
        /// the character with that code: bytes 0x48 0x69 give "Hi". The buffer and count are passed
        /// on unchanged with that string.
        /// </summary>
        private void SCD_dev_OnData(TscDevice device, byte[] buff, int count)
        {
            string str_data = "";
                
            SCD_Log("DATA:" + device.device_properties.devicename + ":Cnt:" + count);

            for (int icnt = 0; icnt < count; icnt++)
            {
                str_data = str_data + (char)buff[icnt];
            }

            SCD_ReceiveDataWrite(str_data, buff, count, device);
        }

        /// <summary>
        /// Clears the call state before replying, so the call counts as closed even when bNoTermRsp
        /// withholds the TERMRSP. The reply carries response 1, and the request is then passed on
        /// through IPTClientCloseRequest.
        /// </summary>
        private void SCD_dev_OnTERMRQU(TscDevice device)
        {
            opt.bConnectStatus = false;
            device.device_status.LL.connected = false;
            SCD_Log("received TERMRQU for " + device.device_properties.devicename);
            if (!bNoTermRsp)
            {
                SCD_Log("send TERMRSP    for " + device.device_properties.devicename);
                TscDeviceMsg_TERMRSP msg = new TscDeviceMsg_TERMRSP();
                msg.response.val = 1;
                device_ref.SendMsg(msg);
            }
            else
            {
                SCD_Log("Do NOT send TERMRSP    for " + device.device_properties.devicename);
            }
            if (IPTClientCloseRequest != null)
            {
                IPTClientCloseRequest(device.device_properties.devicename, device.getClientConnectTo());
            }
        }

        /// <summary>
        /// Ends the call from this side: it clears the state, sends TERMRQU and at once reports
        /// close response 1 through IPTClientCloseResponse, without waiting for the server's
        /// TERMRSP. It sends even when no call was open and always returns true.
        /// </summary>
        public bool SCD_DisconnectRequest()
        {
            bool bResult = false;
            SCD_Log("<-:SCD_DisconnectRequest: Connection Close:");

            opt.bConnectStatus = false;
            device_ref.device_status.LL.connected = false;

            TscDeviceMsg_TERMRQU closemsg = new TscDeviceMsg_TERMRQU();
            device_ref.SendMsg(closemsg);
            if (IPTClientCloseResponse != null)
            {
                IPTClientCloseResponse(device_ref.device_properties.devicename, device_ref.getClientConnectTo(), 1);
            }
            bResult = true;

            return (bResult);
        }


        // Send our deivce ID as a response to Devic eID Request
        public bool SCD_SendDevIdRsp(string devid)
        {
            // Unlike SCD_dev_OnDEVIDRQU, it sends the devid argument rather than the stored
            // deviceID, and only while logged in; bDevIdRespDisabled does not apply here.
            bool bLoggedInToSC = true;
            bool bResult = false;

            if (bLoggedInToSC == opt.bLogInStatus)
            {
                SCD_Log("SCD_SendDevIdRsp:->");
                TscDeviceMsg_DEVIDRSP devid_rsp = new TscDeviceMsg_DEVIDRSP();
                devid_rsp.DeviceID = devid;
                device_ref.SendMsg(devid_rsp);
                bResult = true;
            }
            else
            {
                SCD_Log("SCD_SendDevIdRsp:Error:Not Logged In");
                bResult = false;
            }
            return (bResult);
        }

        // Send a CONRSP to mimic CS connect
        public bool SCD_SendCONRSP()
        {
            // Answers the way SCD_dev_OnCONNRQU does, but with no incoming request and no check of
            // bCS_accept. It returns true whenever logged in, including when it sent the busy
            // response 2.
            bool bLoggedInToSC = true;
            bool bResult = false;

            if (bLoggedInToSC == opt.bLogInStatus)
            {
                SCD_Log("SCD_SendCONRSP:->");
                if (device_ref.device_status.LL.connected == true)
                {
                    SCD_Log("was already CONNECTED ==> BUSY");
                    TscDeviceMsg_CONNRSP msg = new TscDeviceMsg_CONNRSP();
                    msg.response.val = 2;
                    device_ref.SendMsg(msg);
                }
                else
                {
                    SCD_Log("CONNECT request ==> OK");
                    TscDeviceMsg_CONNRSP msg = new TscDeviceMsg_CONNRSP();
                    msg.response.val = 1;
                    device_ref.SendMsg(msg);
                    opt.bConnectStatus = true;
                    device_ref.device_status.LL.connected = true;
                }
                bResult = true;
            }
            else
            {
                SCD_Log("SCD_SendCONRSP:Error:Not Logged In");
                bResult = false;
            }

            return (bResult);
        }
    }
}
