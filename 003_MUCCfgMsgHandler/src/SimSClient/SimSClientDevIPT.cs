/*
 * Acts as an IPT client for a simulated device driven through a single TscDevice. It opens a
 * socket, logs in with either scrambled or public login, and keeps a watchdog timer running. It
 * also answers the server's identifier, firmware, IP-statistic, protocol-version, maintenance,
 * connection and push-channel requests, and several of these answers can be switched off through
 * setter methods. Public SCD_ methods send requests, most of them gated on opt.bLogInStatus or
 * opt.bConnectStatus. The results come back as TscDevice callbacks to the private handlers, which
 * update those flags and raise this class's events. Outgoing in-memory push data allows one
 * unanswered request at a time: further blocks wait in a queue, and each push data transfer
 * response drains one entry. A maintenance request closes the socket and arms a timer that logs in
 * again after the given idle minutes, possibly at a new address.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using MUCCfgMsgHandler;
using TSC3;
using TSC3.Device;
using xSocket;

#endregion

namespace SimSClient
{
    /// <summary>
    /// Derives from DataQueue, whose OnSendData and OnPushData hooks are overridden below. They
    /// route outgoing bytes either as plain call data or as IPT push data.
    /// </summary>
    public class SimSClientDevIPT : DataQueue
    {
        /// <summary>
        /// opt carries the two state flags the whole class checks. bLogInStatus gates the
        /// login-level requests; bConnectStatus gates call data and connect requests. The connect,
        /// login and close handlers set and clear both.
        /// </summary>
        public Options opt = new Options();     // Optionen
        /// <summary>
        /// useScrambledLogin is written just before every login attempt. SCD_IPT_Dev_OnConnected
        /// reads it to choose which login request to send once the socket is up.
        /// </summary>
        public IptOptions IPTOptionsObj = new IptOptions();

        /// <summary>
        /// The one TscDevice this client drives. The constructor creates it and attaches every
        /// callback, and every outgoing message in this class goes through its SendMsg,
        /// SendLoginRequestMsg or SendData.
        /// </summary>
        private TscDevice device_ref;

        /// <summary>
        /// These hold the values of the last SCD_LogIn call. user and pwd go into the login request
        /// sent on connect, and deviceID goes into the automatic device identifier responses.
        /// </summary>
        private string ip = "";
        private int port = 0;
        private string user = "";
        private string pwd = "";
        private string deviceID = "";
        /// <summary>
        /// Firmware version string reported in every device firmware response.
        /// </summary>
        private string sVersion = "1111";

        /// <summary>
        /// Channel number from the most recent push channel open response, whatever that response's
        /// code was.
        /// </summary>
        public long PushChannelNumber
        {
            get { return lPushChannelNumber; }
        }

        public int ProtocolVersion
        {
            get { return iProtocolVersion; }
        }

        /// <summary>
        /// Packet size from the most recent push channel open response. The file branch of
        /// SCD_IPT_PushDataTransferReq rejects files longer than this, so before any channel opens
        /// it is 0 and only an empty file passes that check.
        /// </summary>
        public int CurrentTargetPaketSize
        {
            get { return iCurrentTargetPaketSize; }
        }

        public delegate void LogDelegate(string Msg);
        public event LogDelegate LogIPT;

        /// <summary>
        /// Receives every chunk of incoming call data. SCD_ReceiveDataWrite throws when nothing is
        /// subscribed, so a subscriber must be attached before a connection carries data.
        /// </summary>
        public delegate void ReceiveDataWriteDelegate(String Msg, byte[] buff, int count, TscDevice device);
        public event ReceiveDataWriteDelegate ReceiveDataWrite;

        public delegate void SetChannelNumberDelegate(long lChannelNumber);
        public event SetChannelNumberDelegate SetChannelNumber;

        /// <summary>
        /// Raised for each incoming push data block with a non-empty payload. As with
        /// ReceiveDataWrite, a missing subscriber makes the forwarding method throw.
        /// </summary>
        public delegate void SetPushDataDelegate(int status, int blockNumber, long channelNumber, int dataSourceId, int ArraySize,
            byte[] dataBlock, byte Seq);
        public event SetPushDataDelegate SetPushData;

        /// <summary>
        /// success is true only for login response code 1. newAddress is true only for code 5, with
        /// the redirect address in newAddressString. A failed socket connect reports false, false
        /// and an empty string.
        /// </summary>
        public delegate void IPTLogedInDelegate(bool success, bool newAddress, string newAddressString, TscDevice device);
        public event IPTLogedInDelegate IPTLogedIn;

        public delegate void IPTDevClosedDelegate(TscDevice device);
        public event IPTDevClosedDelegate IPTClosed;

        public delegate void IPTClientOpenResponseDelegate(string clientName, string sNumberToCall, int openState);
        public event IPTClientOpenResponseDelegate IPTClientOpenResponse;

        public delegate void IPTClientCloseRequestDelegate(string clientName, string sNumberToCall);
        public event IPTClientCloseRequestDelegate IPTClientCloseRequest;

        public delegate void IPTClientCloseResponseDelegate(string clientName, string sNumberToCall, int closeState);
        public event IPTClientCloseResponseDelegate IPTClientCloseResponse;

        public delegate void IPTOnPushTargetRegisterResponseDelegate(string sDeviceName, int response, long channelNumber);
        public event IPTOnPushTargetRegisterResponseDelegate IPTPushTargetRegisterResponse;

        public delegate void IPTOnPushTargetDeregisterResponseDelegate(string sDeviceName, int response, string targetName);
        public event IPTOnPushTargetDeregisterResponseDelegate IPTPushTargetDeregisterResponse;

        public delegate void IPTPushChannelOpenResponseDelegate(string sDeviceName, int response, int targetCount, int status,
            int maxPacketSize, int maxWindowSize, int dataSourceId, long channelNumber, byte Seq);
        public event IPTPushChannelOpenResponseDelegate IPTPushChannelOpenResponse;

        public delegate void IPTPushChannelCloseResponseDelegate(string sDeviceName, int response, long PushChannelNumber, byte Seq);
        public event IPTPushChannelCloseResponseDelegate IPTPushChannelCloseResponse;

        public delegate void IPTPushChannelDevCloseRequestDelegate(string sDeviceName, long pushChannelNumber, byte Seq);
        public event IPTPushChannelDevCloseRequestDelegate IPTPushChannelDevCloseRequest;

        /// <summary>
        /// Push data blocks waiting while an earlier push request is still unanswered. SCD_LogIn
        /// empties it, and each push data transfer response takes at most one entry off.
        /// </summary>
        private Queue<pushdata> PushDataQueue = new Queue<pushdata>();

        /// <summary>
        /// Sends a watchdog message each time it elapses. startWatchdogTimer sets its interval from
        /// the login response's watchdog time in minutes.
        /// </summary>
        private System.Timers.Timer WDT_IPT_SendTimerObj = new System.Timers.Timer();

        private const bool SIMSCLIENT_SEND_PUSH_DATA_TRANSFER_RESPONSE = true;

        /// <summary>
        /// Login parameters kept for ReconnectTimer_Elapsed. Only SCD_IPT_Scrambled_LogIn and
        /// SCD_IPT_Public_LogIn set them; calling SCD_LogIn directly leaves them unchanged.
        /// sDeviceName is also the name passed to the push target and push channel events.
        /// </summary>
        private string sServerIP = "";
        private int iServerPort = 26863;
        private string sDeviceName = "";
        private string sPassword = "";
        private string DevId = "";

        /// <summary>
        /// Login mode reused by a reconnect. Each of the two public login wrappers sets it.
        /// </summary>
        private bool scrambledLogin = true;

        /// <summary>
        /// These switches are set by the SCD_..._Set methods below. Each true value suppresses or
        /// changes one automatic behaviour: watchdog sending, identifier, IP-statistic, connection
        /// close, firmware or protocol version answers. bEarlyDevID instead makes the identifier go
        /// out early on connect.
        /// </summary>
        private bool bWDTDisabled = false;
        private bool bDevIdRespDisabled = false;
        private bool bIpStatRespDisabled = false;
        private bool bEarlyDevID = false;
        private bool bIptUkn = false;
        private bool bNoTermRsp = false;
        private bool bNoFWRsp = false;
        private bool bNoPVRsp = false;
        private bool bReconnect = false;
        /// <summary>
        /// got_newAddress and new_Address hold a redirect address taken from a login response with
        /// code 5 or from a maintenance request. The next reconnect uses it once and clears the
        /// flag.
        /// </summary>
        private bool got_newAddress = false;

        /// <summary>
        /// When false, an incoming connection open request that arrives while no call is up gets no
        /// response at all.
        /// </summary>
        private bool bCS_accept = true;

        private long lPushChannelNumber = 0;
        private string new_Address = "";
        private int iProtocolVersion = 0;
        private int iCurrentTargetPaketSize = 0;

        private int MW_timeout = 1;
        /// <summary>
        /// Count of in-memory push data requests sent but not yet answered.
        /// SCD_IPT_PushDataTransferReq queues new blocks instead of sending them while this is
        /// above 0.
        /// </summary>
        private int PushWindow = 0;

        private const int IPT_PUSH_PACKET_SIZE = 1000;
        private const int IPT_PUSH_WINDOW_SIZE = 1;

        /// <summary>
        /// A maintenance request arms this timer to log in again after the requested idle time. It
        /// disables itself when it fires, so it runs once per arming.
        /// </summary>
        System.Timers.Timer ReconnectTimer = new System.Timers.Timer();

        public SimSClientDevIPT()
            : base("Lan")
        {
            // Both flags start false, so every request gated on login or on a call is refused
            // until a login starts.
            opt.bConnectStatus = false;
            opt.bLogInStatus = false;

            // The watchdog is wired up and configured but left stopped. startWatchdogTimer later
            // sets the interval from the login response and starts it, and AutoReset then makes it
            // fire repeatedly.
            WDT_IPT_SendTimerObj.Elapsed += new System.Timers.ElapsedEventHandler(SCD_IPT_WDT_SendTimerCB);
            WDT_IPT_SendTimerObj.AutoReset = true;
            WDT_IPT_SendTimerObj.Enabled = true;
            WDT_IPT_SendTimerObj.Interval = 100000;
            WDT_IPT_SendTimerObj.Stop();

            // The device is marked as using the IPT gate protocol before any callback is attached.
            device_ref = new TscDevice();
            device_ref.device_status.Protocol = TscTypes.eGateProtocol.ipt;

            // Each TscDevice callback is routed to a handler in this class. The handlers update
            // the opt flags and translate the device's messages into this class's events.
            device_ref.OnConnected +=
                new TscDevice.OnConnectDelegate(SCD_IPT_Dev_OnConnected);
            device_ref.OnClosed +=
                new TscDevice.OnCloseDelegate(SCD_IPT_Dev_OnClosed);

            device_ref.OnIptPushTargetRegisterResponse +=
                new TscDevice.OnIptPushTargetRegisterResponseDelegate(SCD_IPT_Dev_OnPushTargetRegisterResponse);
            device_ref.OnIptPushTargetDeregisterResponse +=
                new TscDevice.OnIptPushTargetDeregisterResponseDelegate(SCD_IPT_Dev_OnPushTargetDeRegisterResponse);
            device_ref.OnIptPushChannelOpenResponse +=
                new TscDevice.OnIptPushChannelOpenResponseDelegate(SDC_IPT_Dev_OnIptPushChannelOpenResponse);
            device_ref.OnIptPushChannelCloseResponse +=
                new TscDevice.OnIptPushChannelCloseResponseDelegate(SDC_IPT_Dev_OnIptPushChannelCloseResponse);
            device_ref.OnIptPushDataTransferRequest +=
                new TscDevice.OnIptPushDataTransferRequestDelegate(SDC_IPT_Dev_OnIptPushDataTransferRequest);
            device_ref.OnIptPushDataTransferResponse +=
                new TscDevice.OnIptPushDataTransferResponseDelegate(SDC_IPT_Dev_OnIptPushDataTransferResponse);
            device_ref.OnIptPushChannelCloseRequest +=
                new TscDevice.OnIptPushChannelCloseRequestDelegate(SDC_IPT_Dev_OnIptPushChannelCloseRequest);
            device_ref.OnIptDeviceFirmwareRequest +=
                new TscDevice.OnIptDeviceFirmwareRequestDelegate(SDC_IPT_Dev_OnIptDeviceFirmwareRequest);
            device_ref.OnIptDeviceIdentifierRequest +=
                new TscDevice.OnIptDeviceIdentifierRequestDelegate(SDC_IPT_Dev_OnIptDeviceIdentifierRequest);
            device_ref.OnIptIPStatisticRequest +=
                new TscDevice.OnIptIPStatisticRequestDelegate(SDC_IPT_Dev_OnIptIPStatisticRequest);
            device_ref.OnIptProtocolVersionRequest +=
                new TscDevice.OnIptProtocolVersionRequestDelegate(SDC_IPT_Dev_OnIptProtocolVersionRequest);
            device_ref.OnIptPublicLoginResponse +=
                new TscDevice.OnIptPublicLoginResponseDelegate(SDC_IPT_Dev_OnIptPublicLoginResponse);
            device_ref.OnIptScrambledLoginResponse +=
                new TscDevice.OnIptScrambledLoginResponseDelegate(SDC_IPT_Dev_OnIptScrambledLoginResponse);

            device_ref.OnIptConnectionOpenRequest +=
                new TscDevice.OnIptConnectionOpenRequest_Delegate(device_ref_OnIptConnectionOpenRequest);
            device_ref.OnIptConnectionOpenResponse +=
                new TscDevice.OnIptConnectionOpenResponse_Delegate(device_ref_OnIptConnectionOpenResponse);
            device_ref.OnIptConnectionCloseRequest +=
                new TscDevice.OnIptConnectionCloseRequest_Delegate(device_ref_OnIptConnectionCloseRequest);
            device_ref.OnIptConnectionCloseResponse +=
                new TscDevice.OnIptConnectionCloseResponse_Delegate(device_ref_OnIptConnectionCloseResponse);

            device_ref.OnData +=
                new TscDevice.OnDataDelegate(device_ref_OnData);

            device_ref.OnIptPushTargetNameListResponsed +=
                new TscDevice.OnIptPushTargetNameListResponseDelegate(SDC_IPT_Dev_PushNameListResponse);

            device_ref.OnIptMaintenanceRequest +=
                new TscDevice.OnIptMaintenanceRequestDelegate(device_ref_OnIptMaintenanceRequest);

            device_ref.OnIptProtocolVersionResponse +=
                new TscDevice.OnIptProtocolVersionResponseDelegate(device_ref_OnIptProtocolVersionResponse);

            device_ref.OnWatchdog +=
                new TscDevice.OnWatchdogDelegate(device_ref_OnWatchdog);

            // Configured like the watchdog but left disabled. Only
            // device_ref_OnIptMaintenanceRequest enables it, after setting the interval.
            ReconnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(ReconnectTimer_Elapsed); ;
            ReconnectTimer.AutoReset = true;
            ReconnectTimer.Enabled = false;
            ReconnectTimer.Interval = 100000;
            ReconnectTimer.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread, since no SynchronizingObject is set, when the reconnect
        /// delay ends. It picks the stored redirect address if there is one, otherwise the last
        /// server IP, and logs in again with the stored credentials and login mode.
        /// </summary>
        void ReconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string sAddress = "";
           
            // Disabling first stops AutoReset from firing the timer again while this login attempt
            // runs.
            ReconnectTimer.Enabled = false;
            // Clearing the link flag means an incoming connection open request after the new login
            // is accepted rather than answered as busy.
            device_ref.device_status.LL.connected = false;
            

            // Example: after a maintenance request naming a new address, that address is tried
            // here. got_newAddress is then cleared below, so a later reconnect goes back to
            // sServerIP unless another redirect arrives.
            if(got_newAddress && new_Address != "" )
            {
               sAddress = new_Address;      
               SCD_Log("NEW ADDRESS ==> reconnect to " + sAddress);
            }
            else
            {
               sAddress = sServerIP;       
               SCD_Log("RECONNECT ==> reconnect to " + sAddress);
            }

            // The two branches differ only in the mode written to IPTOptionsObj, which
            // SCD_IPT_Dev_OnConnected reads to pick the login request. SCD_LogIn returns false
            // without connecting if opt.bLogInStatus is still true at this point.
            if (scrambledLogin)
            {
                got_newAddress = false;
                SCD_Log("SCD_IPT_Scrambled_LogIn:Server-IP:" + sAddress + "Port:" + iServerPort + "User:" + sDeviceName + "Pass:***" + "ID:" + DevId);
                IPTOptionsObj.useScrambledLogin = true;
                SCD_LogIn(sAddress, iServerPort, sDeviceName, sPassword, DevId);
            }
            else
            {
                got_newAddress = false;
                SCD_Log("SCD_IPT_Public_LogIn:Server-IP:" + sAddress + "Port:" + iServerPort + "User:" + sDeviceName + "Pass:***" + "ID:" + DevId);
                IPTOptionsObj.useScrambledLogin = false;
                SCD_LogIn(sAddress, iServerPort, sDeviceName, sPassword, DevId);
            }
        }

        /// <summary>
        /// Answers the maintenance request as performed and blocks the calling thread for 1.5 s
        /// between sending that answer and closing the socket. It then arms the reconnect timer for
        /// idleTime minutes.
        /// </summary>
        void device_ref_OnIptMaintenanceRequest(TscDevice device, int idleTime, string newAddress, byte seq)
        {
            SCD_Log("OnIptMaintenanceRequest:Received for:" + device.device_properties.devicename);
            SCD_Log("-- Window=" + idleTime + " newAddress=" + newAddress);

            TscDeviceMsg_IptMaintenanceResponse msg_resp_imr
                = new TscDeviceMsg_IptMaintenanceResponse(seq);
            msg_resp_imr.response.val = 1;  // Performed

            device_ref.SendMsg(msg_resp_imr);
            System.Threading.Thread.Sleep(1500);

            SCD_Log("Close:Socket");
            device_ref.Close();

            if (newAddress != "")
            {
                // An empty newAddress does not set the flag, but new_Address is still overwritten.
                // The reconnect then falls back to the stored server IP, because it also checks
                // for an empty string.
                got_newAddress = true;
            }

            new_Address = newAddress;

            // idleTime is in minutes: 3 gives 3 * 60000 = 180000 ms. The product is computed in
            // int arithmetic before it is assigned to the double Interval.
            ReconnectTimer.Interval = idleTime * 60000;      // (1000 / 1000 * 60) *1000 
            ReconnectTimer.Enabled = true;
        }


        /// <summary>
        /// Forwards the peer's close result together with the number stored by SCD_ConnectRequest.
        /// No state changes here.
        /// </summary>
        private void device_ref_OnIptConnectionCloseResponse(TscDevice device, int response, byte seq)
        {
            SCD_Log("device_ref_OnIptConnectionCloseResponse:Received:IptConnectionCloseResponse for:" + device.device_properties.devicename + "Response:" + response);

            if (IPTClientCloseResponse != null)
            {
                IPTClientCloseResponse(device.device_properties.devicename, device.getClientConnectTo(), response);
            }
        }

        /// <summary>
        /// Response 1 means the call is up; any other value is treated as refused. Both outcomes
        /// clear connect_inProgress and report 1 or 0, not the raw code, to IPTClientOpenResponse.
        /// </summary>
        private void device_ref_OnIptConnectionOpenResponse(TscDevice device, int response, byte seq)
        {
            SCD_Log("SCD_dev_OnIptConnectionOpenResponse:Received:IptConnectionOpenResponse for:" + device.device_properties.devicename + "Response:" + response);

            if (response == 1)
            {
                SCD_Log("Connect:Response:CONNECT");
                opt.bConnectStatus = true;
                device.device_status.LL.connected = true;

                if (IPTClientOpenResponse != null)
                {
                    IPTClientOpenResponse(device.device_properties.devicename, device.getClientConnectTo(), 1);
                }
            }
            else
            {
                SCD_Log("Connect:Response:?");
                opt.bConnectStatus = false;
                SCD_Log("NO CARRIER");
                device.device_status.LL.connected = false;
                if (IPTClientOpenResponse != null)
                {
                    IPTClientOpenResponse(device.device_properties.devicename, device.getClientConnectTo(), 0);
                }
            }

            device.device_status.LL.connect_inProgress = false;
        }

        /// <summary>
        /// Maps each byte to the char with the same code, so 0x41 becomes 'A' and 0xE9 becomes 'é',
        /// and the string has exactly count chars. The raw buffer is forwarded alongside, and bytes
        /// past count are ignored.
        /// </summary>
        private void device_ref_OnData(TscDevice device, byte[] buff, int count)
        {
            string str = "";

            SCD_Log("DATA Cnt:" + count + ":");

            for (int i = 0; i < count; i++)
            {
                str = str + (char)(buff[i]);
            }

            SCD_ReceiveDataWrite(str, buff, count, device);
        }

        /// <summary>
        /// The other side ended the call. Local state drops first, then the response is sent unless
        /// bNoTermRsp is set, and IPTClientCloseRequest is raised in both cases.
        /// </summary>
        private void device_ref_OnIptConnectionCloseRequest(TscDevice device, byte seq)
        {
            opt.bConnectStatus = false;
            device.device_status.LL.connected = false;
            SCD_Log("NO CARRIER");

            System.Console.WriteLine("received IptConnectionCloseRequest for " + device.device_properties.devicename + " SEQ=" + seq);

            if (!bNoTermRsp)
            {
                System.Console.WriteLine("send IptConnectionCloseResponse    for " + device.device_properties.devicename + " SEQ=" + seq);

                TscDeviceMsg_IptConnectionCloseResponse msg = new TscDeviceMsg_IptConnectionCloseResponse(seq);
                msg.response.val = 1;	// No error
                device_ref.SendMsg(msg);

            }
            else
                System.Console.WriteLine("Do NOT send IptConnectionCloseResponse    for " + device.device_properties.devicename);

            if (IPTClientCloseRequest != null)
            {
                IPTClientCloseRequest(device.device_properties.devicename, device.getClientConnectTo());
            }
        }

        /// <summary>
        /// There are three outcomes. If a call is already up, the answer is busy (response 2). If
        /// no call is up and bCS_accept is set, the answer is accept (response 1). If bCS_accept is
        /// clear, no answer is sent. Only the accept path changes state, and every answer reuses
        /// the request's seq.
        /// </summary>
        private void device_ref_OnIptConnectionOpenRequest(TscDevice device, string number, byte seq)
        {
            SCD_Log("SCD_dev_OnIptConnectionOpenRequest:Number:" + number + ":Received:IptConnectionOpenRequest:for:" + device.device_properties.devicename);
            SCD_Log("Connect:Request:<-");

            if (device.device_status.LL.connected)
            {
                SCD_Log("was already CONNECTED ==> BUSY");
                TscDeviceMsg_IptConnectionOpenResponse msg = new TscDeviceMsg_IptConnectionOpenResponse(seq);
                msg.response.val = 2;
                device.SendMsg(msg);
            }
            else
            {
                if (bCS_accept)
                {
                    SCD_Log("CONNECT request ==> OK");
                    TscDeviceMsg_IptConnectionOpenResponse msg = new TscDeviceMsg_IptConnectionOpenResponse(seq);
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

            // The two checks below only log the link-level and CS flags after the decision has
            // been made.
            if (device.device_status.LL.connected == false)
            {
                SCD_Log("device.device_status.LL.connected == false");
            }
            else
            {
                SCD_Log("device.device_status.LL.connected == true");
            }

            if (!device.device_status.CS.connected)
            {
                SCD_Log("device.device_status.CS.connected == false");
            }
            else
            {
                SCD_Log("device.device_status.CS.connected == true");
            }
        }

        /// <summary>
        /// Sends the filter fields exactly as given, and only while the login flag is set. The
        /// answer arrives in SDC_IPT_Dev_PushNameListResponse, which only logs it.
        /// </summary>
        public bool SCD_IPT_PushtargetNameListRequest(PushTargetNameListParameter NameListPara)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_PushtargetNameListRequest:");
                TscDeviceMsg_IptPushTargetNamelistRequest msg = new TscDeviceMsg_IptPushTargetNamelistRequest(device_ref.getNextSeqNo());
                    msg.pushTargetNameListFilter.account = NameListPara.sAccount;
                    msg.pushTargetNameListFilter.deviceId = NameListPara.sDeviceID;
                    msg.pushTargetNameListFilter.number = NameListPara.sNumber;
                    msg.pushTargetNameListFilter.targetName = NameListPara.sTargetName;
                    msg.pushTargetNameListFilter.version = NameListPara.sVersion;
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_PushtargetNameListRequest:Error:Not Connected");
                retVal = false;
            }
            return (retVal);
        }

        /// <summary>
        /// Gated on the call flag, not on login, so it refuses only while a call is up. The number
        /// is stored on the device so the open and close handlers can report it through
        /// getClientConnectTo. opt.bConnectStatus is set later by the open response, not here.
        /// </summary>
        public bool SCD_ConnectRequest(string clientName, string sNumberToCall)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bConnectStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_ConnectRequest:Error:Already Connected");
                retVal = false;
            }
            else
            {
                SCD_Log("SCD_ConnectRequest:Calling:" + sNumberToCall);
                TscDeviceMsg_IptConnectionOpenRequest msg = new TscDeviceMsg_IptConnectionOpenRequest(device_ref.getNextSeqNo());
                msg.number = sNumberToCall;
                device_ref.setClientConnectTo(sNumberToCall);
                device_ref.SendMsg(msg);
                retVal = true;
            }

            return (retVal);
        }

        /// <summary>
        /// Prefixes every message with "IPT:" and does nothing when LogIPT has no subscriber. It
        /// always returns true.
        /// </summary>
        private bool SCD_Log(String Msg)
        {
            if (LogIPT != null)
            {
                LogIPT("IPT:" + Msg);
            }

            return (true);
        }

        /// <summary>
        /// Unlike SCD_Log, a missing subscriber is an error here. The exception propagates out of
        /// device_ref_OnData to whoever raised OnData.
        /// </summary>
        private bool SCD_ReceiveDataWrite(string Msg, byte[] buff, int count, TscDevice device)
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
        /// Raised with every push channel open response, so subscribers get the channel number even
        /// when the open failed.
        /// </summary>
        private bool SCD_IPT_SetChannelNumber(long lChannelNumber)
        {
            if (SetChannelNumber != null)
            {
                SetChannelNumber(lChannelNumber);
            }

            return (true);
        }

        /// <summary>
        /// Throws when SetPushData has no subscriber. Its caller,
        /// SDC_IPT_Dev_OnIptPushDataTransferRequest, calls it before sending its response.
        /// </summary>
        private bool SCD_IPT_SetPushData(int status, int blockNumber, long channelNumber, int dataSourceId, int ArraySize,
            byte[] dataBlock, byte Seq)
        {
            if (SetPushData != null)
            {
                SetPushData(status, blockNumber, channelNumber, dataSourceId, ArraySize, dataBlock, Seq);
            }
            else
            {
                
                throw new Exception("The delegate is not registered.");
            }

            return (true);
        }

        /// <summary>
        /// DataQueue hook for outgoing call data. The connection check in SCD_SendData decides
        /// whether anything is sent.
        /// </summary>
        public override void OnSendData(byte[] DataBuffer, int len)
        {
            SCD_SendData(DataBuffer, len);
        }

        /// <summary>
        /// DataQueue hook for push data. Every value arrives as text and is converted in
        /// SCD_IPT_PushDataTransferReq. A non-null pathToFileToSend selects the file branch, which
        /// ignores DataBuffer and len.
        /// </summary>
        public override void OnPushData(byte[] DataBuffer, int len, string channelNumber, string sourceID, string status, string blockNumber, string pathToFileToSend)
        {
            SCD_IPT_PushDataTransferReq(DataBuffer, len, channelNumber, sourceID, status, blockNumber, pathToFileToSend);
        }

        /// <summary>
        /// Sends raw bytes only while a call is up (opt.bConnectStatus); the login flag is not
        /// checked.
        /// </summary>
        public bool SCD_SendData(byte[] baDataBuffer, int iLen)
        {
            bool bConnectStatusDone = true;
            bool retVal = false;

            SCD_Log("SCD_SendData:Len:" + iLen + "Data:" + baDataBuffer);

            if (opt.bConnectStatus == bConnectStatusDone)
            {
                device_ref.SendData(baDataBuffer, iLen);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_SendData:false:NotConnected");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Stores the login parameters for later reconnects, selects scrambled login and starts the
        /// connection. The result is whatever SCD_LogIn returns.
        /// </summary>
        public bool SCD_IPT_Scrambled_LogIn(string ip_, int port_, string user_, string pwd_, string devid_)
        {
            sServerIP = ip_;
            iServerPort = port_;
            sDeviceName = user_;
            sPassword = pwd_;
            DevId = devid_;

            scrambledLogin = true;
            got_newAddress = false;

            SCD_Log("SCD_IPT_Scrambled_LogIn:Server-IP:" + ip_ + "Port:" + port_ + "User:" + user_ + "Pass:***" + "ID:" + devid_);
            
            IPTOptionsObj.useScrambledLogin = true;
            return SCD_LogIn(ip_, port_, user_, pwd_, devid_);
        }

        /// <summary>
        /// Reads the whole file into memory and sends it as call data. The result reflects only the
        /// connection check: a missing file is logged but still returns true.
        /// </summary>
        public bool SCD_SendFile(string sPathToFileToSend)
        {
            bool bConnectStatusDone = true;
            bool retVal = false;
            uint uiSeqNo = 0;

            SCD_Log("Found File to Send:" + sPathToFileToSend);

            if (opt.bConnectStatus == bConnectStatusDone)
            {
                uiSeqNo = device_ref.getNextSeqNo();
                if (File.Exists(sPathToFileToSend))
                {
                    SCD_Log("File:" + sPathToFileToSend + ":Exist");
                    FileInfo file = new FileInfo(sPathToFileToSend);
                    SCD_Log("File Length:" + file.Length);

                    byte[] bytes = File.ReadAllBytes(sPathToFileToSend);
                    device_ref.SendData(bytes, (int)file.Length);

                }
                else
                {
                    SCD_Log("Error:File Does not exist");
                }
                retVal = true;
            }
            else
            {
                SCD_Log("Error: Not Connected or Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// There are two branches. With a null path, the given bytes are sent under the one-request
        /// push window. With a path, the file is read and sent directly, bypassing window and
        /// queue. Both need the login flag and parse the channel, source, status and block numbers
        /// from text.
        /// </summary>
        public bool SCD_IPT_PushDataTransferReq(byte[] baPushData, int iLen, string sChannelNumber, string sSourceID, string sStatus,
            string sBlockNumber, string sPathToFileToSend)
        {

            bool retVal = false;
            bool bLogInStatusDone = true;

            byte uiSeqNo = 0;

            TscDeviceMsg_IptPushDataTransferRequest msg;

            if (sPathToFileToSend == null)
            {
                if (opt.bLogInStatus == bLogInStatusDone)
                {
                    // Example: three calls in a row send the first block (PushWindow becomes 1)
                    // and queue the other two. Each push data transfer response lowers the window
                    // to 0 and sends the next queued block, so blocks leave in call order, one at
                    // a time.
                    if (PushWindow > 0)
                    {
                        pushdata newEntry = new pushdata();
                        newEntry.MyByteArray = baPushData;
                        newEntry.TextLength = iLen;
                        newEntry.ChannelNumberText = sChannelNumber;
                        newEntry.SourceIDText = sSourceID;
                        newEntry.StatusText = sStatus;
                        newEntry.BlockNumberText = sBlockNumber;
                        PushDataQueue.Enqueue(newEntry);
                        SCD_Log("WINDOW>0 --> Pushdata Queued");
                        retVal = true;
                    }
                    else
                    {
                        uiSeqNo = device_ref.getNextSeqNo();

                        SCD_Log("SCD_IPT_PushDataTransferReq:Len:" + iLen + "SourceID:" + sSourceID + "Status:" + sStatus +
                            "BlockNumber:" + sBlockNumber + "SeqNum:" + uiSeqNo);

                        msg = new TscDeviceMsg_IptPushDataTransferRequest(uiSeqNo);
                        msg.ArraySize.val = iLen;
                        // Convert.ToInt32 and Convert.ToByte throw on non-numeric text, and ToByte
                        // also throws on values outside 0..255. The sequence number has already
                        // been drawn by then, but the window is not yet raised.
                        int i32ChannelNumber = Convert.ToInt32(sChannelNumber);
                        msg.channelNumber.val = i32ChannelNumber;
                        int i32SourceID = Convert.ToInt32(sSourceID);
                        msg.dataSourceId.val = i32SourceID;
                        byte i8Status = Convert.ToByte(sStatus);
                        msg.status.val = i8Status;
                        byte i8BlockNumber = Convert.ToByte(sBlockNumber);
                        msg.blockNumber.val = i8BlockNumber;
                        msg.dataBlock = baPushData;
                        PushWindow++;
                        device_ref.SendMsg(msg);
                        retVal = true;
                    }
                }
                else
                {
                    SCD_Log("Error:Not Logged In");
                    retVal = false;
                }
            }
            else
            {
                SCD_Log("Found File to Send:" + sPathToFileToSend);

                if (opt.bLogInStatus == bLogInStatusDone)
                {
                    uiSeqNo = device_ref.getNextSeqNo();
                    if (File.Exists(sPathToFileToSend))
                    {
                        SCD_Log("File:" + sPathToFileToSend + ":Exist");

                        FileInfo file = new FileInfo(sPathToFileToSend);
                        SCD_Log("File Length:" + file.Length);

                        // The limit comes from the last push channel open response. With
                        // maxPacketSize 500, a 500-byte file is sent and a 501-byte file makes the
                        // method return false. A missing file, by contrast, still returns true
                        // below.
                        if (file.Length > iCurrentTargetPaketSize)
                        {
                            SCD_Log("Error File Length exceeds:Length of File:" + file.Length + ":Target Paket Size" + iCurrentTargetPaketSize);
                            return (false);
                        }

                        StreamReader sr = new StreamReader(sPathToFileToSend, System.Text.Encoding.GetEncoding(28591), false);

                        // The file is read as Latin-1, one char per byte, so narrowing each char
                        // gives back the file's bytes. The buffers are one element longer than the
                        // file, but only file.Length bytes are announced in ArraySize.
                        byte[] bytes = new byte[file.Length + 1];
                        char[] chars = new char[file.Length + 1];
                        sr.ReadBlock(chars, 0, (int)file.Length);

                        for (int i = 0; i < file.Length; i++)
                        {
                            bytes[i] = (byte)chars[i];
                        }

                        sr.Close();

                        SCD_Log("PushDataTransferReq:Len:" + file.Length + "SourceID:" + sSourceID + "Status:" + sStatus +
                                "BlockNumber:" + sBlockNumber + "SeqNum:" + uiSeqNo);
                        msg = new TscDeviceMsg_IptPushDataTransferRequest(uiSeqNo);
                        msg.ArraySize.val = (int)file.Length;
                        int i32ChannelNumber = Convert.ToInt32(sChannelNumber);
                        msg.channelNumber.val = i32ChannelNumber;
                        int i32SourceID = Convert.ToInt32(sSourceID);
                        msg.dataSourceId.val = i32SourceID;
                        byte i8Status = Convert.ToByte(sStatus);
                        msg.status.val = i8Status;
                        byte i8BlockNumber = Convert.ToByte(sBlockNumber);
                        msg.blockNumber.val = i8BlockNumber;
                        msg.dataBlock = bytes;
                        device_ref.SendMsg(msg);
                    }
                    else
                    {
                        SCD_Log("Error:File Does not exist");
                    }
                    retVal = true;
                }
                else
                {
                    SCD_Log("Error:Not Logged In");
                    retVal = false;
                }
            }
            return (retVal);
        }

        /// <summary>
        /// Same as SCD_IPT_Scrambled_LogIn except that it selects public login, both for this
        /// attempt and for later reconnects.
        /// </summary>
        public bool SCD_IPT_Public_LogIn(string ip_, int port_, string user_, string pwd_, string devid_)
        {

            sServerIP = ip_;
            iServerPort = port_;
            sDeviceName = user_;
            sPassword = pwd_;
            DevId = devid_;

            scrambledLogin = false;
            got_newAddress = false;

            SCD_Log("SCD_IPT_Public_LogIn:Server-IP:" + ip_ + "Port:" + port_ + "User:" + user_ + "Pass:***" + "ID:" + devid_);
            
            IPTOptionsObj.useScrambledLogin = false;
            return SCD_LogIn(ip_, port_, user_, pwd_, devid_);
        }

        /// <summary>
        /// Asks the server to open a push channel to the given target. The channel number and
        /// packet size come back in SDC_IPT_Dev_OnIptPushChannelOpenResponse. SeqOut receives the
        /// device's IPT_send_sequence_number read right after this request's number is drawn.
        /// int.Parse throws on an AckTimeout that is not an integer.
        /// </summary>
        public bool SCD_IPT_PushChannelOpenRequest(string TargetName, string Account, string Number, string Version, string DevID,
            string AckTimeout, ref int SeqOut)
        {

            bool bLogInStatusDone = true;
            bool retVal = false;
            byte uiSeqNo = 0;

            SCD_Log("SCD_IPT_PushChannelOpenRequest:TargetName:" + TargetName + "Account:" + Account +
                    ":Number:" + Number + ":Version:" + Version + ":Dev-ID:" + DevID);

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("Request:PushChannelOpen");
                uiSeqNo = device_ref.getNextSeqNo();
                TscDeviceMsg_IptPushChannelOpenRequest msg = new TscDeviceMsg_IptPushChannelOpenRequest(uiSeqNo);
                SeqOut = device_ref.device_status.IPT_send_sequence_number;
                msg.ackTimeout.val = int.Parse(AckTimeout);
                msg.target.targetName = TargetName;
                msg.target.version = Version;
                msg.target.number = Number;
                msg.target.deviceId = DevID;
                msg.target.account = Account;
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("Error:NotLoggedIn");
                retVal = false;
            }
            return (retVal);
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
        /// outside the int range. The sequence number has already been drawn by then.
        /// </summary>
        public bool SCD_IPT_PushChannelCloseRequest(string sChannelNumber)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;
            byte uiSeqNo = 0;
            SCD_Log("SCD_IPT_PushChannelCloseRequest:ChannelNumber:" + sChannelNumber);

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                uiSeqNo = device_ref.getNextSeqNo();
                TscDeviceMsg_IptPushChannelCloseRequest msg = new TscDeviceMsg_IptPushChannelCloseRequest(uiSeqNo);
                Int32 i32_channelNumber = Convert.ToInt32(sChannelNumber);
                msg.PushChannelNumber.val = i32_channelNumber;
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("Error:NotLoggedIn");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Starts the socket connection only. The login request itself goes out from
        /// SCD_IPT_Dev_OnConnected once the connect completes.
        /// </summary>
        public bool SCD_LogIn(string ip_, int port_, string user_, string pwd_, string devid_)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;
            ip = ip_;
            port = port_;
            user = user_;
            pwd = pwd_;
            deviceID = devid_;

            // The flag is raised below as soon as the connect starts, so a second call is refused
            // until a connect failure, a failed login or a close lowers it again.
            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_LogIn:Error:AlreadyDone");
                retVal = false;
            }
            else
            {
                SCD_Log("SCD_LogIn:Server-IP:" + ip_ + "Port:" + port_ + "User:" + user_ + "Pass:***" + "ID:" + devid_);
                device_ref.device_properties.devicename = user;
                device_ref.device_properties.devicepwd = pwd;
                device_ref.device_status.LL.connected = false;
                device_ref.device_status.LL.connect_inProgress = false;

                // A new session starts with no queued push data and an empty push window.
                PushDataQueue.Clear();
                PushWindow = 0;

                SCD_Log("Start:Socket:Connection");
                // IPAddress.Parse accepts only a literal IPv4 or IPv6 address and throws
                // FormatException on a host name, before the login flag is raised.
                device_ref.BeginConnect(System.Net.IPAddress.Parse(ip), port);
                SCD_Log("Waiting:For:SocketConnect...");

                opt.bLogInStatus = true;
                retVal = true;
            }
            return (retVal);
        }

        /// <summary>
        /// Stops the watchdog, waits 1.5 s, closes the socket and clears both flags regardless of
        /// state. The return value only says whether a call connection was up at the time.
        /// </summary>
        public bool SCD_IPT_LogOutAndClose()
        {
            bool bConnectStatusDone = true;
            bool retVal = false;

            SCD_Log("SCD_Close:Close:Request:LogOut and Close");

            if (opt.bConnectStatus == bConnectStatusDone)
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            WDT_IPT_SendTimerObj.Stop();

            SCD_Log("Send:LogOut");
            System.Threading.Thread.Sleep(1500);

            SCD_Log("Close:Socket");
            device_ref.device_status.LL.connected = false;
            device_ref.Close();

            opt.bLogInStatus = false;
            opt.bConnectStatus = false;
            
            return (retVal);
        }

        /// <summary>
        /// Announces this device as a push target. Both size strings are parsed with
        /// Convert.ToInt32, which throws on non-numeric text. The result arrives in
        /// SCD_IPT_Dev_OnPushTargetRegisterResponse.
        /// </summary>
        public bool SCD_IPT_PushTargetRegisterRequest(string sPushTargetName, string sMaxWindowSize, string sMaxPaketSize)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;
            SCD_Log("PushTargetRegisterRequest:TargetName:" + sPushTargetName + "WinSize:" + sMaxWindowSize + "PakSize" + sMaxPaketSize);

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("Register:PushTarget");
                TscDeviceMsg_IptPushTargetRegisterRequest msg = new TscDeviceMsg_IptPushTargetRegisterRequest(device_ref.getNextSeqNo());
                msg.targetName = sPushTargetName;
                msg.maxPacketSize.val = Convert.ToInt32(sMaxPaketSize);
                msg.maxWindowSize.val = Convert.ToInt32(sMaxWindowSize);
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("Error:NotLoggedIn");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Removes a push target by name while the login flag is set. The result arrives in
        /// SCD_IPT_Dev_OnPushTargetDeRegisterResponse.
        /// </summary>
        public bool SCD_IPT_PushTargetDeRegisterRequest(string sPushTargetName)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;
            SCD_Log("SCD_IPT_PushTargetDeRegisterRequest:Target:" + sPushTargetName);

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("DeRegister:PushTarget");
                TscDeviceMsg_IptPushTargetDeregisterRequest msg = new TscDeviceMsg_IptPushTargetDeregisterRequest(device_ref.getNextSeqNo());
                msg.targetName = sPushTargetName;
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Sends a watchdog response on demand. Unlike SCD_IPT_SendWDT, it carries no sequence
        /// number and draws none.
        /// </summary>
        public bool SCD_IPT_SendWtgRsp()
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_SendWtgRsp:->");
                TscDeviceMsg_IptWtgResponse msg = new TscDeviceMsg_IptWtgResponse();
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_SendWtgRsp:Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Sends a watchdog request with a freshly drawn sequence number, independently of the
        /// periodic timer.
        /// </summary>
        public bool SCD_IPT_SendWDT()
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_SendWtgReq:->");
                TscDeviceMsg_IptWtgRequest msg = new TscDeviceMsg_IptWtgRequest(device_ref.getNextSeqNo());
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_SendWtgReq:Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Passing true disables the periodic watchdog sending. The timer keeps firing, but its
        /// callback returns early.
        /// </summary>
        public void SCD_IPT_SetWDTState(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bWDTDisabled = true;
            }
            else
            {
                bWDTDisabled = false;
            }
        }

        /// <summary>
        /// true stops the automatic device identifier responses. SCD_IPT_SendDevIdRsp still sends
        /// one on demand.
        /// </summary>
        public void SCD_IPT_SetDevIdrespState(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bDevIdRespDisabled = true;
            }
            else
            {
                bDevIdRespDisabled = false;
            }
        }

        /// <summary>
        /// true suppresses any answer to IP-statistic requests, including the unknown-command
        /// answer chosen by SCD_IPT_SetIptUkn.
        /// </summary>
        public void SCD_IPT_SetIpStatRespState(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bIpStatRespDisabled = true;
            }
            else
            {
                bIpStatRespDisabled = false;
            }
        }

        /// <summary>
        /// true makes SCD_IPT_Dev_OnConnected send a device identifier response right after the
        /// login request, without waiting for the server to ask.
        /// </summary>
        public void SCD_SetEarlyDevID(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bEarlyDevID = true;
            }
            else
            {
                bEarlyDevID = false;
            }
        }

        /// <summary>
        /// true answers IP-statistic requests with an unknown-command response instead of
        /// statistics.
        /// </summary>
        public void SCD_IPT_SetIptUkn(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bIptUkn = true;
            }
            else
            {
                bIptUkn = false;
            }
        }

        /// <summary>
        /// false leaves incoming connection open requests unanswered when no call is up. A busy
        /// answer is still sent while a call is up.
        /// </summary>
        public void SCD_SetCS_accept(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bCS_accept = true;
            }
            else
            {
                bCS_accept = false;
            }
        }


        /// <summary>
        /// true skips the response to an incoming connection close request. The local state is
        /// still cleared and IPTClientCloseRequest still raised.
        /// </summary>
        public void SCD_SetNoTermrsp(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bNoTermRsp = true;
            }
            else
            {
                bNoTermRsp = false;
            }
        }

        /// <summary>
        /// true suppresses the answer to device firmware requests.
        /// </summary>
        public void SCD_SetNoFWRsp(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bNoFWRsp = true;
            }
            else
            {
                bNoFWRsp = false;
            }
        }

        /// <summary>
        /// true suppresses the answer to protocol version requests.
        /// </summary>
        public void SCD_SetNoPVRsp(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bNoPVRsp = true;
            }
            else
            {
                bNoPVRsp = false;
            }
        }

        public void SCD_Reconnect(bool bState)
        {
            bool bDone = true;

            if (bState == bDone)
            {
                bReconnect = true;
            }
            else
            {
                bReconnect = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each watchdog interval. It sends a watchdog response
        /// message, not a request, while the login flag is set. bWDTDisabled is checked first and
        /// takes precedence over the login state.
        /// </summary>
        public void SCD_IPT_WDT_SendTimerCB(object source, System.Timers.ElapsedEventArgs e)
        {
            bool bDone = true;
            SCD_Log("SCD_IPT_WDT_SendTimerCB:Expired");

            if (bWDTDisabled == bDone)
            {
                return;
            }
            else if (opt.bLogInStatus == bDone)
            {
                SCD_Log("SCD_IPT_WDT_SendTimerCB:->");
                TscDeviceMsg_IptWtgResponse msg = new TscDeviceMsg_IptWtgResponse();      // Watchdog response
                device_ref.SendMsg(msg);
                return;
            }
            else
            {
                SCD_Log("SCD_IPT_WDT_SendTimerCB:Error:NotLogedIn");
                return;
            }
        }

        /// <summary>
        /// Completes the socket connect started by SCD_LogIn. On failure both flags drop and
        /// IPTLogedIn reports false, false. On success the login request type follows
        /// IPTOptionsObj, using the user and pwd last given to SCD_LogIn. The login result arrives
        /// later in one of the two login response handlers.
        /// </summary>
        private void SCD_IPT_Dev_OnConnected(TscDevice device, bool success)
        {
            bool bDone = true;
            SCD_Log("<-: Device On Connected:");

            if (success == false)
            {
                SCD_Log("Socket:Connection:Error");
                opt.bLogInStatus = false;
                opt.bConnectStatus = false;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(false, false, "", device);
                }
                return;
            }

            SCD_Log("Socket:Connection:Success:<-");

            if (IPTOptionsObj.useScrambledLogin == bDone)
            {
                SCD_Log("Use:Scrambled:Login");
                TscDeviceMsg_IptScrambledLoginRequest msg = new TscDeviceMsg_IptScrambledLoginRequest();
                msg.User = (user);
                msg.Password = (pwd);

                device.SendLoginRequestMsg(msg);
            }
            else
            {
                SCD_Log("Use:Public:Login");
                TscDeviceMsg_IptPublicLoginRequest msg = new TscDeviceMsg_IptPublicLoginRequest();
                msg.User = (user);
                msg.Password = (pwd);

                device.SendLoginRequestMsg(msg);
            }

            SCD_Log("Send Login:User=" + device.device_properties.devicename + " pwd=***");
            SCD_Log("TscDeviceMsg_LOGINRQU->");

            // The early identifier response carries sequence number 0 and the deviceID from
            // SCD_LogIn, and it goes out right after the login request.
            if (bEarlyDevID == bDone)
            {
                SCD_Log("send DevIDRsp");
                TscDeviceMsg_IptDeviceIdentifierResponse msg_resp_ide
                     = new TscDeviceMsg_IptDeviceIdentifierResponse(0);
                msg_resp_ide.deviceID = deviceID;
                device.SendMsg(msg_resp_ide);
            }
        }

        /// <summary>
        /// Stops the watchdog and clears both flags before raising IPTClosed, so an IPTClosed
        /// subscriber that calls SCD_LogIn passes its login check. The 100 ms sleep blocks the
        /// thread that delivered the close.
        /// </summary>
        private void SCD_IPT_Dev_OnClosed(TscDevice device)
        {
            SCD_Log("<-:Device On Close Request");
            SCD_Log("device " + device.device_properties.devicename + " closed");

            WDT_IPT_SendTimerObj.Stop();

            opt.bLogInStatus = false;
            opt.bConnectStatus = false;

            System.Threading.Thread.Sleep(100);

            if (IPTClosed != null)
            {
                IPTClosed(device);
            }              
        }

        /// <summary>
        /// The login response gives the watchdog time in minutes, and the timer wants
        /// milliseconds: a watchdogTime of 5 gives 5 * 60 * 1000 = 300000 ms. A watchdogTime of 0
        /// starts no watchdog, and one beyond the timer's range keeps the longest interval it
        /// takes.
        /// </summary>
        private void startWatchdogTimer(int watchdogTime)
        {
            if (watchdogTime > 0)
            {
                WDT_IPT_SendTimerObj.Interval = Math.Min(watchdogTime * 60.0 * 1000, int.MaxValue);

                WDT_IPT_SendTimerObj.Start();
            }
        }

        /// <summary>
        /// Code 1 starts the watchdog, sets the login flag and reports success. Code 5 means the
        /// server names another address, which is stored for ReconnectTimer_Elapsed and reported;
        /// no reconnect is started here. Any other code is a failed login. Every outcome clears
        /// opt.bConnectStatus.
        /// </summary>
        private void SDC_IPT_Dev_OnIptScrambledLoginResponse(TscDevice device,
                int response,
                int watchdogTime,
               string newAddress)
        {
            SCD_Log("<-:Scrambled Login Response");
            SCD_Log("Received Scrambled LoginRSP  SuccessFlag:" + response + " wdt:" + watchdogTime + ":DeviceName:" + device.device_properties.devicename);

            if (response == 1)
            {
                SCD_Log("LogIn:Successful:WDT:" + watchdogTime);
                startWatchdogTimer(watchdogTime);

                opt.bLogInStatus = true;
                opt.bConnectStatus = false;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(true, false, "", device);
                }

            }
            else if (response == 5)
            {
                SCD_Log("Scambled LogIn: new Address");

                opt.bLogInStatus = false;
                opt.bConnectStatus = false;

                    got_newAddress = true;
                    new_Address = newAddress;

                    if (IPTLogedIn != null)
                    {
                        IPTLogedIn(false, true, new_Address, device);
                    }
            }
            else
            {
                SCD_Log("LogIn:Error");

                opt.bLogInStatus = false;
                opt.bConnectStatus = false;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(false, false, "", device);
                }
            }
        }

        /// <summary>
        /// Handles the public login response exactly like SDC_IPT_Dev_OnIptScrambledLoginResponse;
        /// only the log text differs, so the two must be changed together to stay alike.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPublicLoginResponse(TscDevice device,
                int response,
                int watchdogTime,
               string newAddress)
        {
            SCD_Log("<-:Public Login Response");
            SCD_Log("Received Public LoginRSP  SuccessFlag:" + response + " wdt:" + watchdogTime + ":DeviceName:" + device.device_properties.devicename);

            if (response == 1)
            {
                SCD_Log("LogIn:Successful:WDT:" + watchdogTime);
                SCD_Log("**********************************");
                startWatchdogTimer(watchdogTime);

                opt.bLogInStatus = true;
                opt.bConnectStatus = false;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(true, false, "", device);
                }
            }
            else if (response == 5)
            {
                SCD_Log("Public LogIn: new Address");

                opt.bLogInStatus = false;
                opt.bConnectStatus = false;

                got_newAddress = true;
                new_Address = newAddress;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(false, true, new_Address, device);
                }
            }
            else
            {
                SCD_Log("LogIn:Error");

                opt.bLogInStatus = false;
                opt.bConnectStatus = false;

                if (IPTLogedIn != null)
                {
                    IPTLogedIn(false, false, "", device);
                }
            }
        }

        /// <summary>
        /// The switch only picks a log text. The raw code and channel number go to
        /// IPTPushTargetRegisterResponse under sDeviceName, the name stored by the last public or
        /// scrambled login wrapper, not the device's own name.
        /// </summary>
        private void SCD_IPT_Dev_OnPushTargetRegisterResponse(TscDevice device, int response,
                       long channelNumber, byte Seq)
        {
            SCD_Log("<-:Push Target Register Response:");
            SCD_Log("RegisterResponse:" + response + ":Channel-Number:" + channelNumber + ":DeviceName:" + device.device_properties.devicename + ":SeqNum:" + Seq);

            switch (response)
            {
                case 0:
                    SCD_Log("PushTarget:Registration:Rejected:Wrong Window Size ?");
                    break;
                case 1:
                    SCD_Log("PushTarget:Register:Success");
                    break;
                case 2:
                    SCD_Log("PushTarget:Register:Rejected:AlreadyExist");
                    break;
                default:
                    SCD_Log("CommonError:Fehler_Registrierung_abgelehnt");
                    break;
            }

            if (IPTPushTargetRegisterResponse != null)
            {
                IPTPushTargetRegisterResponse(sDeviceName, response, channelNumber);
            }
        }

        /// <summary>
        /// As with registration, the switch only chooses a log line, and the raw code and target
        /// name are forwarded under sDeviceName.
        /// </summary>
        private void SCD_IPT_Dev_OnPushTargetDeRegisterResponse(TscDevice device, int response,
        string targetName, byte Seq)
        {
            SCD_Log("<-:Push Target DeRegister Response");
            SCD_Log("DeRegisterResponse:" + response + " Target:" + targetName + ":DeviceName:" + device.device_properties.devicename + ":SeqNum:" + Seq);

            switch (response)
            {
                case 0:
                    SCD_Log("CommonError:0:DeRegistration:Error");
                    break;
                case 1:
                    SCD_Log("DeRegistration:Success");
                    break;
                default:
                    SCD_Log("CommonError:DeRegistration:Error");
                    break;
            }

            if (IPTPushTargetDeregisterResponse != null)
            {
                IPTPushTargetDeregisterResponse(sDeviceName, response, targetName);
            }
        }

        /// <summary>
        /// Whatever the response code, the packet size and channel number replace the stored ones
        /// and SetChannelNumber is raised, so a failed open also overwrites them. Example: a
        /// response with maxPacketSize 1000 and channel 7 makes CurrentTargetPaketSize 1000 and
        /// PushChannelNumber 7.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPushChannelOpenResponse(TscDevice device,
                        int response,
                         int targetCount,
                         int status,
                         int maxPacketSize,
                         int maxWindowSize,
                         int dataSourceId,
                         long channelNumber,
                        byte Seq)
        {
            SCD_Log("<-:Push Channel Open Response");
            SCD_Log("Response:" + response + ":DeviceName:"  + device.device_properties.devicename + ":targetCount:"
                    + targetCount + ":status:" + status + ":maxPacketSize:" + maxPacketSize + ":maxWindowSize:" +
                        maxWindowSize + ":dataSourceId:" + dataSourceId + ":ChannelNumber:" + channelNumber + ":SeqNum:" + Seq);

            switch (response)
            {
                case 0:
                    SCD_Log("Error:Push_Target_nicht_erreichbar");
                    break;
                case 1:
                    SCD_Log("Success:Uebertragungskanal_erfolgreich_installiert");
                    break;
                case 2:
                    SCD_Log("Error:Push_Target_nicht_definiert");
                    break;
                default:
                    SCD_Log("Error:?:Push Target Error");
                    break;
            }

            iCurrentTargetPaketSize = maxPacketSize;
            lPushChannelNumber = channelNumber;
            SCD_IPT_SetChannelNumber(lPushChannelNumber);

            if (IPTPushChannelOpenResponse != null)
            {
                IPTPushChannelOpenResponse(sDeviceName, response, targetCount, status, maxPacketSize, maxWindowSize, dataSourceId,
                    channelNumber, Seq);
            }
        }

        /// <summary>
        /// Code 1 is logged as success and every other code as an error, and the raw code is
        /// forwarded. The stored lPushChannelNumber is left unchanged.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPushChannelCloseResponse(TscDevice device,
                               int response,
                                    long PushChannelNumber,
                               byte Seq)
        {
            SCD_Log("<-:Push Channel Close Response:" + response + ":ChannelNum:" + PushChannelNumber + ":SeqNum:" + Seq);

            switch (response)
            {
                case 1:
                    SCD_Log("Success:1:Uebertragungskanal_erfolgreich_geschlossen");
                    break;
                default:
                    SCD_Log("CommonError:Fehler_Push_Target_nicht_erreichbar");
                    break;
            }

            if (IPTPushChannelCloseResponse != null)
            {
                IPTPushChannelCloseResponse(sDeviceName, response, PushChannelNumber, Seq);
            }
        }

        /// <summary>
        /// The server closed a push channel. The handler always answers success, echoing the
        /// server's Seq and channel number, then raises IPTPushChannelDevCloseRequest. The channel
        /// number is narrowed from long to int for the message.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPushChannelCloseRequest(TscDevice device,
                                   long PushChannelNumber,
                                    byte Seq)
        {
            SCD_Log("<-:Push Channel Close Request:ChannelNum:" + PushChannelNumber);
            SCD_Log("Push Channel was terminatet by Server:ChannelNum:" + PushChannelNumber);
            SCD_Log("Send Message PushChannelCloseResponse:ChannelNum:" + PushChannelNumber);
            SCD_Log("SeqNum:" + Seq);

            TscDeviceMsg_IptPushChannelCloseResponse msg = new TscDeviceMsg_IptPushChannelCloseResponse(Seq);
            msg.PushChannelNumber.val = (int)PushChannelNumber;
            msg.response.val = 1;       // Success
            device_ref.SendMsg(msg);

            if (IPTPushChannelDevCloseRequest != null)
            {
                IPTPushChannelDevCloseRequest(sDeviceName, PushChannelNumber, Seq);
            }
        }

        /// <summary>
        /// Incoming push data: a block with ArraySize above 0 is forwarded, while an empty one is
        /// only answered. The response echoes block, channel, source, status and Seq with response
        /// 1. Because forwarding comes first, an exception from it, such as the one for a missing
        /// SetPushData subscriber, leaves the response unsent.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPushDataTransferRequest(TscDevice device,
                           int status,
                    int blockNumber,
                   long channelNumber,
                           int dataSourceId,
                           int ArraySize,
                           byte[] dataBlock,
                           byte Seq)
        {
            SCD_Log("<-:Push Data Transfer Request Received:Device:" + device.device_properties.devicename + ":status:" + status +
                    ":blockNumber:" + blockNumber + ":channelNumber:" + channelNumber +
                    ":dataSourceId:" + dataSourceId + ":Len:" + ArraySize + ":SeqNum:" + Seq);

            if (ArraySize > 0)
            {
                SCD_IPT_SetPushData(status, blockNumber, channelNumber, dataSourceId, ArraySize, dataBlock, Seq);
            }
            SCD_Log("->:Send Response: Push Data Transfer Response: Success");
            TscDeviceMsg_IptPushDataTransferResponse msg = new TscDeviceMsg_IptPushDataTransferResponse(Seq);
            msg.blockNumber.val = blockNumber;
            msg.channelNumber.val = (int)channelNumber;
            msg.dataSourceId.val = dataSourceId;
            msg.response.val = 1;       // Success
            msg.status.val = status;
            device_ref.SendMsg(msg);
        }

        /// <summary>
        /// Each response frees one slot of the push window. The response code is only logged, so a
        /// rejected block is not resent.
        /// </summary>
        private void SDC_IPT_Dev_OnIptPushDataTransferResponse(TscDevice device,
                          int response,
                   int status,
                  int blockNumber,
                  long channelNumber,
                  int dataSourceId,
                       byte Seq)
        {
            SCD_Log("<-:Push Data Transfer Response Received:Device:" + device.device_properties.devicename + ":Response:" + response + ":status:" +
                     status + ":blockNumber:" + blockNumber + ":channelNumber:" + channelNumber + ":dataSourceId:" +
                     dataSourceId + ":SeqNum:" + Seq);

            PushWindow--;

            switch (response)
            {
                case 0:
                    SCD_Log("Error:Push Data Transpoert nicht möglich");
                    break;
                case 1:
                    SCD_Log("Success:Push Datentransport erfolgreich");
                    break;
                case 2:
                    SCD_Log("Error:Push Target nicht definiert");
                    break;
                case 3:
                    SCD_Log("Error: Verbindung zum Push Target unterbrochen");
                    break;
                default:
                    SCD_Log("Error:?:Push Error");
                    break;
            }

            // Only one queued block leaves per response, so the queue drains at the pace of the
            // server's answers. The block goes back through SCD_IPT_PushDataTransferReq, which
            // raises the window again. If the login flag is down by then, that block is logged as
            // not logged in and is lost, since it was already dequeued.
            if (PushDataQueue.Count > 0 && PushWindow == 0)
            {
                pushdata queueEntry = PushDataQueue.Dequeue();

                SCD_Log("PDQ:send push data from queue");
                SCD_IPT_PushDataTransferReq(queueEntry.MyByteArray, queueEntry.TextLength, queueEntry.ChannelNumberText, queueEntry.SourceIDText,
                    queueEntry.StatusText, queueEntry.BlockNumberText, null);
            }
        }

        /// <summary>
        /// Answers with the request's seq and the deviceID given to SCD_LogIn unless
        /// bDevIdRespDisabled is set.
        /// </summary>
        private void SDC_IPT_Dev_OnIptDeviceIdentifierRequest(TscDevice device, byte seq)
        {
            TscDeviceMsg_IptDeviceIdentifierResponse msg
                = new TscDeviceMsg_IptDeviceIdentifierResponse(seq);

            SCD_Log("<-:Device Identifier Request Received for " + device.device_properties.devicename + " SEQ=" + seq);

            if (!bDevIdRespDisabled)
            {
                SCD_Log("send IptDeviceIdentifierResponse for " + device.device_properties.devicename + " SEQ=" + seq);
                SCD_Log("Device-ID:" + deviceID);

                msg.deviceID = deviceID;
                device_ref.SendMsg(msg);
            }
            else
            {
                SCD_Log("Device-ID-Resp-DISABLED");
            }
        }

        private void SDC_IPT_Dev_OnIptDeviceFirmwareRequest(TscDevice device, byte seq)
        {
            TscDeviceMsg_IptDeviceFirmwareResponse msg;

            SCD_Log("<-:Device Firmware Request for " + device.device_properties.devicename + " SEQ=" + seq);

            if (!bNoFWRsp)
            {
                SCD_Log("send IptDeviceFirmwareResponse for " + device.device_properties.devicename + " SEQ=" + seq);
                SCD_Log("Firmware Version:" + sVersion);

                msg = new TscDeviceMsg_IptDeviceFirmwareResponse(seq);
                msg.version = sVersion;
                device_ref.SendMsg(msg);
            }
            else
            {
                SCD_Log("IptDeviceFirmwareResponse DISABLED");
            }
        }

        /// <summary>
        /// bIpStatRespDisabled is checked before bIptUkn, so disabling the answer also suppresses
        /// the unknown-command reply. The RX and TX counters sent are fixed numbers, not measured
        /// traffic.
        /// </summary>
        private void SDC_IPT_Dev_OnIptIPStatisticRequest(TscDevice device, int cmd, byte seq)
        {
            TscDeviceMsg_IptIPStatisticResponse msg;

            SCD_Log("<-:IP-Statistic Request for " + device.device_properties.devicename + " SEQ=" + seq);

            if (!bIpStatRespDisabled)
            {
                if (!bIptUkn)
                {
                    SCD_Log("send IptIPStatisticResponse for " + device.device_properties.devicename + " SEQ=" + seq);
                    msg = new TscDeviceMsg_IptIPStatisticResponse(seq);
                    msg.IP_RX.val = 654321;
                    msg.IP_TX.val = 123456;
                    msg.response.val = 1;	// Performed
                    device_ref.SendMsg(msg);
                }
                else
                {
                    SCD_Log("send IptUnknownCommandResponse for " + device.device_properties.devicename + " SEQ=" + seq);
                    TscDeviceMsg_IptUnknownCommandResponse msg1 = new TscDeviceMsg_IptUnknownCommandResponse(seq);
                    msg1.unknownRequestCommand.val = 40965;
                    device_ref.SendMsg(msg1);
                }
            }
            else
            {
                SCD_Log("IptIPStatisticResponse DISABLED");
            }
        }

        /// <summary>
        /// Only logs. A response value of 0 or an empty list ends early; otherwise each entry's
        /// fields are logged on one line.
        /// </summary>
        private void SDC_IPT_Dev_PushNameListResponse(TscDevice device, TscDeviceMsg_IptPushTargetNamelistResponse msg, byte seq)
        {
            SCD_Log("<-:Push Name List Response for:" + device.device_properties.devicename + " SEQ=" + seq);

            if (msg.response.val == 0)
            {
                SCD_Log("Allgemeiner Fehler: Namelist kann nicht angezeigt werden");
                return;
            }

            if (msg.nameList.TargetList.Count == 0)
            {
                SCD_Log("Empty Push Target Name List received");
                return;
            }

            SCD_Log("Found Entrys in Push Target Name List: Count:" + msg.nameList.TargetList.Count);

            foreach (PushTargetNameListEntry targetEntry in msg.nameList.TargetList)
            {
                SCD_Log(":TargetName:" + targetEntry.targetName + ":Account:" + targetEntry.account + ":Version:" +
                    targetEntry.version + ":Number:" + targetEntry.number + ":DeviceId:" + targetEntry.deviceId + ":TransferStatus:" + targetEntry.transferStatus);
            }

        }


        /// <summary>
        /// Answers with the request's seq and iProtocolVersion, the value the ProtocolVersion
        /// property also exposes, unless bNoPVRsp is set.
        /// </summary>
        private void SDC_IPT_Dev_OnIptProtocolVersionRequest(TscDevice device, byte seq)
        {
            TscDeviceMsg_IptProtocolVersionResponse msg;
            SCD_Log("<-:Protocol Version Request  for " + device.device_properties.devicename + " SEQ=" + seq);

            if (!bNoPVRsp)
            {
                SCD_Log("send IptProtocolVersionResponse for " + device.device_properties.devicename + " SEQ=" + seq);

                msg = new TscDeviceMsg_IptProtocolVersionResponse(seq);
                msg.response.val = iProtocolVersion;
                device_ref.SendMsg(msg);
            }
            else
            {
                SCD_Log("IptProtocolVersionResponse DISABLED");
            }
        }

        /// <summary>
        /// Clears the call state locally before the close request goes out and does not check
        /// login, so it always returns true. The peer's answer arrives in
        /// device_ref_OnIptConnectionCloseResponse.
        /// </summary>
        public bool SCD_DisconnectRequest()
        {
            bool retVal = false;
            SCD_Log("<-:SCD_DisconnectRequest: Connection Close:");
            opt.bConnectStatus = false;
            device_ref.device_status.LL.connected = false;
            SCD_Log("NO CARRIER");

            TscDeviceMsg_IptConnectionCloseRequest msg = new TscDeviceMsg_IptConnectionCloseRequest(device_ref.getNextSeqNo());
            device_ref.SendMsg(msg);
            retVal = true;

            return (retVal);
        }

        /// <summary>
        /// Sends a protocol version request while the login flag is set. The answer only reaches
        /// device_ref_OnIptProtocolVersionResponse.
        /// </summary>
        public bool SCD_IPT_SendProtVerReq()
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_SendProtVerReq:->");
                TscDeviceMsg_IptProtocolVersionRequest msg = new TscDeviceMsg_IptProtocolVersionRequest(device_ref.getNextSeqNo());
                device_ref.SendMsg(msg);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_SendProtVerReq:Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Only logs the version. It is not stored in iProtocolVersion.
        /// </summary>
        void device_ref_OnIptProtocolVersionResponse(TscDevice device, int response, byte seq)
        {
            SCD_Log("<-:ProtVerRsp PV=" + response);
        }

        void device_ref_OnWatchdog(TscDevice device)
        {
            SCD_Log("<-:Watchdog received");
        }

        /// <summary>
        /// Sends an unsolicited identifier response with sequence number 0, using the given id
        /// instead of the stored deviceID. It requires the login flag.
        /// </summary>
        public bool SCD_IPT_SendDevIdRsp(string devid)
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_SendDevIdRsp:->");
                TscDeviceMsg_IptDeviceIdentifierResponse msg_resp_ide = new TscDeviceMsg_IptDeviceIdentifierResponse(0);
                msg_resp_ide.deviceID = devid;
                device_ref.SendMsg(msg_resp_ide);
                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_SendDevIdRsp:Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Sends a connection open response on demand with sequence number 0. It follows the
        /// busy/accept rule of device_ref_OnIptConnectionOpenRequest but ignores bCS_accept, and it
        /// also requires the login flag.
        /// </summary>
        public bool SCD_IPT_SendConnRsp()
        {
            bool bLogInStatusDone = true;
            bool retVal = false;

            if (opt.bLogInStatus == bLogInStatusDone)
            {
                SCD_Log("SCD_IPT_SendConnRsp:->");

                if (device_ref.device_status.LL.connected)
                {
                    SCD_Log("was already CONNECTED ==> BUSY");
                    TscDeviceMsg_IptConnectionOpenResponse msg = new TscDeviceMsg_IptConnectionOpenResponse(0);
                    msg.response.val = 2;
                    device_ref.SendMsg(msg);
                }
                else
                {
                    SCD_Log("CONNECT request ==> OK");
                    TscDeviceMsg_IptConnectionOpenResponse msg1 = new TscDeviceMsg_IptConnectionOpenResponse(0);
                    msg1.response.val = 1;
                    device_ref.SendMsg(msg1);
                    opt.bConnectStatus = true;
                    device_ref.device_status.LL.connected = true;
                }

                retVal = true;
            }
            else
            {
                SCD_Log("SCD_IPT_SendConnRsp:Error:Not Logged In");
                retVal = false;
            }

            return (retVal);
        }

    }
}
