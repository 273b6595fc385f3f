/*
 * Routes command messages from a message controller to four kinds of links and reports their
 * callbacks back as notification messages and public events. The four links are an IPT gateway
 * session (login, connection to a remote client, push target and push channel), LAN TCP clients,
 * serial modems and a single UDP broadcast object. OnRecvMsg switches on the command ID and calls
 * the public methods. Each connect method rebuilds the link object for its key (gate name, server
 * IP or COM port) by unhooking it, removing it from its dictionary and registering a new one.
 * Device callbacks set static connection flags first, then raise the matching event and post a
 * notification to ControllerID when a controller is present. The flags are shared by every
 * instance and are readable through the static Is_ methods. The protocol stored by the last
 * IPT_LogIn decides which device object every later IPT call uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;

using xSocket;

using CommonData;

using SimSClient;
using SerialTemplate;

namespace MUCCfgMsgHandler
{
	/// <summary>
	/// A MsgNode whose base constructor takes the node address; commands arrive through the
	/// overridden OnRecvMsg. The link dictionaries belong to each instance, but the connection
	/// flags are static, so they reflect whichever instance's callback ran last.
	/// </summary>
	public class MessageHandler : MsgNode
	{
        #region private consts

        /// <summary>
        /// Passed as the device identifier to every login call and to the push channel open
        /// request.
        /// </summary>
        private const String DEVICEID        = "DNT3128";

        #endregion

        #region private properties

        /// <summary>
        /// Serial settings from the most recent MODEM_Connect. The field is null until the first
        /// connect. MODEM_Disconnect writes into it, so it expects an earlier connect.
        /// </summary>
        private ComStructure comStructure;
        /// <summary>
        /// The connector used last by MODEM_Connect, MODEM_Disconnect or MODEMSendData.
        /// MODEMSendData fills it through TryGetValue, so an unknown port leaves it null.
        /// </summary>
        private SerialConnector serialConnector;

        /// <summary>
        /// Gate name from the last Cmd_IPT_Login command. It is the same key under which IPT_LogIn
        /// stores the device object.
        /// </summary>
        private string iptGateName;
        /// <summary>
        /// Job ID of the last send command, whether IPT, LAN, modem or UDP. It is copied into every
        /// Ntf_ReceivedData, so received data is tagged with the most recent send whichever link it
        /// came from.
        /// </summary>
        private string currentJobId;

        /// <summary>
        /// Null when built with the parameterless constructor; every PostMsg is then skipped and
        /// only the events fire.
        /// </summary>
        private MsgController msgCtrl;

        /// <summary>
        /// Destination ID for every notification this handler posts.
        /// </summary>
        private string ControllerID;

        /// <summary>
        /// Set or cleared by OnIptLoggedIn and cleared by OnIptClosed. While false, push target
        /// register and deregister commands are answered locally without reaching the gateway.
        /// </summary>
        private static bool masterConnected;
        /// <summary>
        /// True only after an open response with state 1. Cleared by close requests, close
        /// responses with state 1 and a master close. IPTSendData sends nothing while it is false.
        /// </summary>
        private static bool clientConnected;

        /// <summary>
        /// Follows push target register and deregister responses; only a response of 1 changes it
        /// in the deregister case.
        /// </summary>
        private static bool pushTargetRegistered;
        /// <summary>
        /// Set by a channel open response of 1. Cleared by a close response of 1, a device-side
        /// close request or the end of the session.
        /// </summary>
        private static bool pushChannelOpened;

        /// <summary>
        /// One flag for all LAN servers: the last connect or close callback from any of them
        /// decides its value.
        /// </summary>
        private static bool lanConnected;

        /// <summary>
        /// One flag for all COM ports, in the same way as the LAN flag.
        /// </summary>
        private static bool modemConnected;
        
        /// <summary>
        /// Protocol chosen by the last IPT_LogIn. Every IPT method switches on it, so logging in a
        /// second gate with another protocol changes the path taken for the first one too.
        /// </summary>
        private iProtocolUsage iProtocolUsages;
        /// <summary>
        /// Login variant passed to the last IPT_LogIn; the switch inside IPT_LogIn reads the
        /// parameter of the same name.
        /// </summary>
        private iProtocolUsage iLogInUsage;

        /// <summary>
        /// Device objects keyed by gate or device name. Every IPT method looks its name up here
        /// first and does nothing when the name is absent, even on the plain-text path.
        /// </summary>
        private Dictionary<String, SimSClientDevIPT> IPTClientDevObjs;
        /// <summary>
        /// Single object used for the plain-text protocol whatever device name is given. init wires
        /// only its receive and client open/close callbacks.
        /// </summary>
        private SimSClientDev ClientDevObj;

        /// <summary>
        /// Keyed by server IP only, so two ports on the same IP share one entry and the later
        /// LAN_Connect replaces the earlier one.
        /// </summary>
        private Dictionary<String, Lan> LANClientDevObjs;

        /// <summary>
        /// Null until Cmd_UDP_CreateConnection arrives and again after Cmd_UDP_CloseConnection.
        /// UDPSendData drops data while it is null.
        /// </summary>
        private UDP_Broadcast BroadcastObj;

        /// <summary>
        /// Connectors keyed by COM port name.
        /// </summary>
        private Dictionary<String, SerialConnector> MODEMClientDevObjs;

        #endregion

		#region public events

		/// <summary>
		/// Event when IPT logged in
		/// </summary>
		public delegate void IPTLogedInDelegate(bool success, String clientName);
		/// <summary>
		/// Raised with the device name taken from the callback's device, before the Ntf_IPT_Login
		/// message is posted.
		/// </summary>
		public event IPTLogedInDelegate IPTLogedIn;

		/// <summary>
		/// Event when IPT closed
		/// </summary>
		public delegate void IPTDevClosedDelegate(String clientName);
		public event IPTDevClosedDelegate IPTClosed;

		/// <summary>
		/// Event when IPT opened
		/// </summary>
		public delegate void IPTClientOpenResponseDelegate(String clientName, String sNumberToCall, int openState);
		/// <summary>
		/// openState 1 means open; also raised directly with 1 when a connect command arrives while
		/// already connected.
		/// </summary>
		public event IPTClientOpenResponseDelegate IPTClientOpenResponse;

		/// <summary>
		/// Event IPT client Close request
		/// </summary>
		public delegate void IPTClientCloseRequestDelegate(String clientName, String sNumberToCall);
		public event IPTClientCloseRequestDelegate IPTClientCloseRequest;

		/// <summary>
		/// Event when IPT closed
		/// </summary>
		public delegate void IPTClientCloseResponseDelegate(String clientName, String sNumberToCall, int closeState);
		public event IPTClientCloseResponseDelegate IPTClientCloseResponse;

		/// <summary>
		/// Event if device got data
		/// </summary>
		public delegate void IPTDevReceiveDataWriteDelegate(byte[] buff, int count, String clientName, String sNumberToCall);
		/// <summary>
		/// Raised for data from the plain-text object and from every gate object; count is passed
		/// on as the device reported it.
		/// </summary>
		public event IPTDevReceiveDataWriteDelegate IPTDevReceiveDataWrite;

		/// <summary>
		/// Event for IPT Push Channel Open
		/// </summary>
		public delegate void IPTOnPushChannelOpenResponseDelegate(String sDeviceName, int response, int targetCount, int status, int maxPacketSize, int maxWindowSize, int dataSourceId, long channelNumber);
		/// <summary>
		/// Raised after pushChannelOpened has been updated; the sequence byte from the device is
		/// not passed on.
		/// </summary>
		public event IPTOnPushChannelOpenResponseDelegate IPTPushChannelOpenResponse;

		/// <summary>
		/// Event for IPT Push Channel Close Response
		/// </summary>
		public delegate void IPTOnPushChannelCloseResponseDelegate(String sDeviceName, int response, long pushChannelNumber);
		public event IPTOnPushChannelCloseResponseDelegate IPTPushChannelCloseResponse;

		/// <summary>
		/// Event fot IPT Push Channel Close Request from device
		/// </summary>
		public delegate void IPTOnPushChannelCloseRequestDelegate(String sDeviceName, long pushChannelNumber);
		public event IPTOnPushChannelCloseRequestDelegate IPTPushChannelCloseRequest;

		/// <summary>
		/// Event when LAN connected
		/// </summary>
		public delegate void LANConnectedDelegate(String sServerIP, int iServerPort, bool success);
		/// <summary>
		/// IP and port come from casting the callback's device to xClient.
		/// </summary>
		public event LANConnectedDelegate LANConnected;

		/// <summary>
		/// Event when LAN closed
		/// </summary>
		public delegate void LANDisconnectedDelegate(String sServerIP, int iServerPort);
		public event LANDisconnectedDelegate LANDisconnected;

		/// <summary>
		/// Event when LAN client got through
		/// </summary>
		public delegate void LANReceiveDataWriteDelegate(byte[] buff, int count, String sServerIP, int iServerPort);
		public event LANReceiveDataWriteDelegate LANReceiveDataWrite;

		/// <summary>
		/// Event when Modem connected
		/// </summary>
		public delegate void MODEMConnectedDelegate(String comPort, String reponseText, bool success);
		/// <summary>
		/// Raised after modemConnected has been updated from success.
		/// </summary>
		public event MODEMConnectedDelegate MODEMConnected;

		/// <summary>
		/// Event when Modem disconnected
		/// </summary>
		public delegate void MODEMDisconnectedDelegate(String comPort);
		public event MODEMDisconnectedDelegate MODEMDisconnected;

		/// <summary>
		/// Event when MODEM got data
		/// </summary>
		public delegate void MODEMReceiveDataWriteDelegate(byte[] buff, int count, String comPort);
		public event MODEMReceiveDataWriteDelegate MODEMReceiveDataWrite;

		#endregion

		/// <summary>
		/// Empty address and no controller: the handler then reports only through its events.
		/// </summary>
		public MessageHandler() : base("")
		{
			init("", "", null);		// Initialize client list
		}

		/// <summary>
		/// ControllerID is where every notification is sent; msgCtrl may be null, which suppresses
		/// posting.
		/// </summary>
		public MessageHandler(string _addr, String ControllerID, MsgController msgCtrl) : base(_addr)
		{
			init(_addr, ControllerID, msgCtrl);		// Initialize client list
		}

		/// <summary>
		/// Creates the plain-text device and hooks its handlers. Then it answers CommonInterface's
		/// state queries with the static flag readers and creates empty link dictionaries. Each
		/// instance adds the CommonInterface handlers again, but they are static methods reading
		/// static flags, so every call returns the same value.
		/// </summary>
		private void init(string _addr, String ControllerID, MsgController msgCtrl)
		{
            this.msgCtrl = msgCtrl;

            this.ControllerID = ControllerID;

            // intit
            this.ClientDevObj = new SimSClientDev();
            this.ClientDevObj.ReceiveDataWrite += new SimSClientDev.ReceiveDataWriteDelegate(this.IPTReceiveDataWrite);
            this.ClientDevObj.IPTClientOpenResponse += new SimSClientDevIPT.IPTClientOpenResponseDelegate(this.OnIPTClientOpenResponse);
            this.ClientDevObj.IPTClientCloseRequest += new SimSClientDevIPT.IPTClientCloseRequestDelegate(this.OnIPTClientCloseRequest);
            this.ClientDevObj.IPTClientCloseResponse += new SimSClientDevIPT.IPTClientCloseResponseDelegate(this.OnIPTClientCloseResponse);

            // CommonInterface queries are answered from the static flags, not from any particular
            // instance or device.
            CommonInterface.On_Is_IPTMasterConnected += Is_IPTMasterConnected;
            CommonInterface.On_Is_IPTPushTargetRegistered += Is_IPTPushTargetRegistered;
            CommonInterface.On_Is_IPTPushTChannelOpened += Is_IPTPushChannelOpened;

            this.IPTClientDevObjs = new Dictionary<String, SimSClientDevIPT>();
            this.LANClientDevObjs = new Dictionary<string, Lan>();
            this.MODEMClientDevObjs = new Dictionary<String, SerialConnector>();
        }

        /// <summary>
        /// Static readers of the shared flags; they report the last callback seen by any instance,
        /// not the state of a particular link.
        /// </summary>
        public static bool Is_LANConnected()
        {
            return lanConnected;
        }

        public static bool Is_MODEMConnected()
        {
            return modemConnected;
        }

        public static bool Is_IPTMasterConnected()
        {
            return masterConnected;
        }

        public static bool Is_IPTClientConnected()
        {
            return clientConnected;
        }

        public static bool Is_IPTPushTargetRegistered()
        {
            return pushTargetRegistered;
        }

        public static bool Is_IPTPushChannelOpened()
        {
            return pushChannelOpened;
        }

        /// <summary>
        /// One device object per gate name. Each registration also hooks this instance to the
        /// static CommonInterface push events, unhooking it first, so that an instance with several
        /// gates still handles each push request once.
        /// </summary>
        private void registerDevIPT(String iptMasterName)
        {
            // Does nothing for a name that already exists. IPT_LogIn removes the entry beforehand,
            // so each login gets a fresh device object.
            if (!IPTClientDevObjs.ContainsKey(iptMasterName))
            {
                SimSClientDevIPT iptDev = new SimSClientDevIPT();
                IPTClientDevObjs.Add(iptMasterName, iptDev);
                iptDev.LogIPT += new SimSClientDevIPT.LogDelegate(this.IPTLogWrite);
                iptDev.ReceiveDataWrite += new SimSClientDevIPT.ReceiveDataWriteDelegate(this.IPTReceiveDataWrite);
                iptDev.IPTLogedIn += new SimSClientDevIPT.IPTLogedInDelegate(this.OnIptLoggedIn);
                iptDev.IPTClosed += new SimSClientDevIPT.IPTDevClosedDelegate(this.OnIptClosed);
                iptDev.IPTClientOpenResponse += new SimSClientDevIPT.IPTClientOpenResponseDelegate(this.OnIPTClientOpenResponse);
                iptDev.IPTClientCloseRequest += new SimSClientDevIPT.IPTClientCloseRequestDelegate(this.OnIPTClientCloseRequest);
                iptDev.IPTClientCloseResponse += new SimSClientDevIPT.IPTClientCloseResponseDelegate(this.OnIPTClientCloseResponse);
				// Push target, push data and push channel callbacks are wired only here, so only
				// the SSL gate objects can report push events.
				iptDev.IPTPushTargetRegisterResponse += new SimSClientDevIPT.IPTOnPushTargetRegisterResponseDelegate(this.OnIPTPushTargetRegisterResponse);
				iptDev.IPTPushTargetDeregisterResponse += new SimSClientDevIPT.IPTOnPushTargetDeregisterResponseDelegate(this.OnIPTPushTargetDeregisterResponse);
				iptDev.SetPushData += new SimSClientDevIPT.SetPushDataDelegate(this.OnPushDataReceived);
				iptDev.IPTPushChannelOpenResponse += new SimSClientDevIPT.IPTPushChannelOpenResponseDelegate(this.OnPushChannelOpenResponse);
				iptDev.IPTPushChannelCloseResponse += new SimSClientDevIPT.IPTPushChannelCloseResponseDelegate(this.OnPushChannelCloseResponse);

				CommonInterface.OnIPTPushChannelOpenRequest -= new CommonInterface.IPTPushChannelOpenRequestDelegate(this.PushChannelOpenRequest);
				CommonInterface.OnIPTPushChannelCloseRequest -= new CommonInterface.IPTPushChannelCloseRequestDelegate(this.PushChannelCloseRequest);
				CommonInterface.OnIPTPushData -= new CommonInterface.IPTOnPushDataDelegate(this.PushDataTransferReq);
				CommonInterface.OnIPTPushChannelOpenRequest += new CommonInterface.IPTPushChannelOpenRequestDelegate(this.PushChannelOpenRequest);
				CommonInterface.OnIPTPushChannelCloseRequest += new CommonInterface.IPTPushChannelCloseRequestDelegate(this.PushChannelCloseRequest);

				iptDev.IPTPushChannelDevCloseRequest += new SimSClientDevIPT.IPTPushChannelDevCloseRequestDelegate(this.OnPushChannelDevCloseRequest);
				CommonInterface.OnIPTPushData += new CommonInterface.IPTOnPushDataDelegate(this.PushDataTransferReq);
            }
        }

        /// <summary>
        /// Unhooks every handler but neither closes the session nor removes the entry; IPT_LogIn
        /// removes it afterwards. The CommonInterface push hooks are per instance, so deregistering
        /// one of several gates stops push requests for all of them until the next registration.
        /// </summary>
        private void deregisterDevIPT(String iptMasterName)
        {
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(iptMasterName, out iptDev))
            {
                iptDev.LogIPT -= new SimSClientDevIPT.LogDelegate(this.IPTLogWrite);
                iptDev.ReceiveDataWrite -= new SimSClientDevIPT.ReceiveDataWriteDelegate(this.IPTReceiveDataWrite);
                iptDev.IPTLogedIn -= new SimSClientDevIPT.IPTLogedInDelegate(this.OnIptLoggedIn);
                iptDev.IPTClosed -= new SimSClientDevIPT.IPTDevClosedDelegate(this.OnIptClosed);
                iptDev.IPTClientOpenResponse -= new SimSClientDevIPT.IPTClientOpenResponseDelegate(this.OnIPTClientOpenResponse);
                iptDev.IPTClientCloseRequest -= new SimSClientDevIPT.IPTClientCloseRequestDelegate(this.OnIPTClientCloseRequest);
                iptDev.IPTClientCloseResponse -= new SimSClientDevIPT.IPTClientCloseResponseDelegate(this.OnIPTClientCloseResponse);
				iptDev.IPTPushTargetRegisterResponse -= new SimSClientDevIPT.IPTOnPushTargetRegisterResponseDelegate(this.OnIPTPushTargetRegisterResponse);
				iptDev.IPTPushTargetDeregisterResponse -= new SimSClientDevIPT.IPTOnPushTargetDeregisterResponseDelegate(this.OnIPTPushTargetDeregisterResponse);
				iptDev.SetPushData -= new SimSClientDevIPT.SetPushDataDelegate(this.OnPushDataReceived);
				iptDev.IPTPushChannelOpenResponse -= new SimSClientDevIPT.IPTPushChannelOpenResponseDelegate(this.OnPushChannelOpenResponse);
				iptDev.IPTPushChannelCloseResponse -= new SimSClientDevIPT.IPTPushChannelCloseResponseDelegate(this.OnPushChannelCloseResponse);

        		CommonInterface.OnIPTPushChannelOpenRequest -= new CommonInterface.IPTPushChannelOpenRequestDelegate(this.PushChannelOpenRequest);
				CommonInterface.OnIPTPushChannelCloseRequest -= new CommonInterface.IPTPushChannelCloseRequestDelegate(this.PushChannelCloseRequest);

				iptDev.IPTPushChannelDevCloseRequest -= new SimSClientDevIPT.IPTPushChannelDevCloseRequestDelegate(this.OnPushChannelDevCloseRequest);
				CommonInterface.OnIPTPushData -= new CommonInterface.IPTOnPushDataDelegate(this.PushDataTransferReq);
            }
        }

        /// <summary>
        /// Creates one Lan object per server IP and hooks its connect, close and data callbacks.
        /// The SSL choice is applied later, in LAN_Connect.
        /// </summary>
        private void registerDevLAN(String serverIP, bool useSSL)
        {
            if (!LANClientDevObjs.ContainsKey(serverIP))
            {
                Lan lan = new Lan();
                LANClientDevObjs.Add(serverIP, lan);
                lan.LANConnected += new Lan.LANConnectDelegate(this.OnLanConnected);
                lan.LANDisconnected += new Lan.LANDisconnectedDelegate(this.OnLanClosed);
                lan.LANDataReceived += new Lan.LANDataReceivedDelegate(this.OnLANClient_LANDataReceived);
            }
        }

        /// <summary>
        /// Only unhooks the callbacks. The Lan object is neither disconnected nor removed here;
        /// LAN_Connect removes the entry right after.
        /// </summary>
        private void deregisterDevLAN(String lanServerIP)
        {
            Lan lan;
            if (LANClientDevObjs.TryGetValue(lanServerIP, out lan))
            {
                lan.LANConnected -= new Lan.LANConnectDelegate(this.OnLanConnected);
                lan.LANDisconnected -= new Lan.LANDisconnectedDelegate(this.OnLanClosed);
                lan.LANDataReceived -= new Lan.LANDataReceivedDelegate(this.OnLANClient_LANDataReceived);
            }
        }

        /// <summary>
        /// The connector receives the current comStructure and the controller. The doc comment on
        /// MODEM_Connect explains which settings those are at this point.
        /// </summary>
        private void registerDevMODEM(String comPort)
        {
            if (!MODEMClientDevObjs.ContainsKey(comPort))
            {
                SerialConnector serialConnector = new SerialConnector(comStructure, this.msgCtrl);
                MODEMClientDevObjs.Add(comPort, serialConnector);
                serialConnector.MODEMConnected += new SerialConnector.MODEMConnectDelegate(this.OnModemConnected);
                serialConnector.MODEMDisconnected += new SerialConnector.MODEMDisconnectedDelegate(this.OnModemClosed);
                serialConnector.MODEMDataReceived += new SerialConnector.MODEMDataReceivedDelegate(this.OnMODEMDataReceived);
            }
        }

        /// <summary>
        /// Unlike the LAN version, this also starts closing the serial port asynchronously, so a
        /// reconnect on the same port first releases the old connector.
        /// </summary>
        private void deregisterDevMODEM(String comPort)
        {
            SerialConnector serialConnector;
            if (MODEMClientDevObjs.TryGetValue(comPort, out serialConnector))
            {
                serialConnector.MODEMConnected -= new SerialConnector.MODEMConnectDelegate(this.OnModemConnected);
                serialConnector.MODEMDisconnected -= new SerialConnector.MODEMDisconnectedDelegate(this.OnModemClosed);
                serialConnector.MODEMDataReceived -= new SerialConnector.MODEMDataReceivedDelegate(this.OnMODEMDataReceived);

                serialConnector.CloseSerialPort_ASynch();
            }
        }

        /// <summary>
        /// Replaces any existing broadcast object, closing the old one first. The handler goes on
        /// the static UDPDataReceived event, so this deregister-before-create keeps one
        /// subscription per instance.
        /// </summary>
        private void registerDevUDP()
        {
            if (BroadcastObj != null)
            {
                deregisterDevUDP();
            }
            BroadcastObj = new UDP_Broadcast();
            UDP_Broadcast.UDPDataReceived += new UDP_Broadcast.UDPDataReceivedDelegate(UDP_Broadcast_UDPDataReceived);
        }

        /// <summary>
        /// Does nothing when no broadcast object exists, so repeated close commands are harmless.
        /// </summary>
        private void deregisterDevUDP()
        {
            if(BroadcastObj != null)
            {
                UDP_Broadcast.UDPDataReceived -= new UDP_Broadcast.UDPDataReceivedDelegate(UDP_Broadcast_UDPDataReceived);
                BroadcastObj.Close();
                BroadcastObj = null;
            }
        }

        public override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// Dispatches on CommandID; command IDs without a case are ignored. Any exception in a
		/// case, such as a failed Enum.Parse, a null data block or a missing device, is swallowed
		/// and produces no notification.
		/// </summary>
		public override void OnRecvMsg(Msg msg)
		{

			try {
				switch (msg.CommandID)
				{
					case eCommandID.Cmd_IPT_Login:
						{
							// Login commands always use the SSL protocol with the public login
							// variant.
							String sServerIP = msg.IP;
							int iServerPort = msg.Port;
							iptGateName = msg.sData;
							String iptPassword = msg.sData1;
							IPT_LogIn(iptGateName, iptPassword, sServerIP, iServerPort, iProtocolUsage.IP_Cmd_SSL, iProtocolUsage.IPT_Public);
							break;
						}
					// A list of blocks in dataBlocks takes precedence over the single dataBlock.
					case eCommandID.Cmd_IPTDevData:
						currentJobId = msg.JobId;

						string sDeviceName = msg.sData;
						Object data;
						if (msg.dataBlocks != null)
						{
							data = msg.dataBlocks;
						}
						else
						{
							data = msg.dataBlock;
						}
						// The connection source decides between the push channel path and the
						// client connection path for the same command.
						if (CommonResources.CurrentConnectionSource == eConnectionSource.IPT)
						{
							// push channel has to be opened/created first
							PushDataTransferReq(sDeviceName, data, msg.SMLInternMsgDelay);
						}
						else
						{
							IPTSendData(sDeviceName, data, msg.SMLInternMsgDelay);
						}

						break;
					case eCommandID.Cmd_IPT_LogOut:
						String sDevName = msg.sData;
						IPT_Logout(sDevName);
						break;

					case eCommandID.Cmd_ConnectToIPTClient:
						{
							// sData is the dictionary key of the gate, sData1 the client name and
							// sData2 the number to call.
							String sDeviceName2 = msg.sData;
							String sClientName = msg.sData1;
							String sNumberToCall = msg.sData2;
							// When a client link is already up, no request is sent and a success
							// (state 1) is reported at once through the normal open-response path.
							if (!clientConnected)
							{
								System.Console.WriteLine("- Cmd_ConnectToIPTClient " + sDeviceName2 + " " + sClientName + " " + sNumberToCall);
								IPTConnectToClient(sDeviceName2, sClientName, sNumberToCall);
							}
							else
							{
								System.Console.WriteLine("+ Cmd_ConnectToIPTClient " + sDeviceName2 + " " + sClientName + " " + sNumberToCall);
								OnIPTClientOpenResponse(sClientName, sNumberToCall, 1);
							}
							break;
						}

					// When no client link is up, a close state of 1 is reported without a request,
					// which posts a disconnect notification with bData true.
					case eCommandID.Cmd_IPT_DisconnectFromClient:
						String sDeviceN = msg.sData;
						String sClientN = msg.sData1;
						String sNumberToC = msg.sData2;
						if (clientConnected)
						{
							IPTDisconnectFromClient(sDeviceN);
						}
						else
						{
							OnIPTClientCloseResponse(sClientN, sNumberToC, 1);
						}
						break;

                    case eCommandID.Cmd_Connect_LAN:
                        {
                            String sServerIP = msg.IP;
                            int iServerPort = msg.Port;
                            bool useSSL = msg.bData;
                            LAN_Connect(sServerIP, iServerPort, useSSL);
                            break;
                        }
                    // Parity, stop bits and handshake are parsed by .NET enum member name, for
                    // example "None" or "Even" for Parity. An unknown or null name throws, which
                    // the catch below swallows, so nothing connects.
                    case eCommandID.Cmd_Connect_MODEM:
                        {
                            int baudRate = msg.iData;
                            int dataBits = msg.iData1;
                            String comPort = msg.sData;
                            String dialNumber = msg.sData1;
                            Parity parity = (Parity)Enum.Parse(typeof(Parity), msg.sData2);
                            StopBits stopbits = (StopBits)Enum.Parse(typeof(StopBits), msg.sData3);
                            Handshake flowcontrol = (Handshake)Enum.Parse(typeof(Handshake), msg.sData4);
                            MODEM_Connect(comPort, baudRate, dataBits, parity, stopbits, flowcontrol, dialNumber);
                            break;
                        }
                    // The IP comes from sData and the port from iData here, not from msg.IP and
                    // msg.Port as in the connect command.
                    case eCommandID.Cmd_LAN_Disconnect:
                        String sLANServerIP = msg.sData;
                        int iLANServerPort = msg.iData;
                        LAN_Disconnect(sLANServerIP, iLANServerPort);
                        break;

                     case eCommandID.Cmd_MODEM_Disconnect:
                        String comPortID = msg.sData;
                        MODEM_Disconnect(comPortID);
                        break;

                    // The LAN object is chosen by msg.IP, which must match the IP used in
                    // LAN_Connect.
                    case eCommandID.Cmd_LAN_SendData:
                        {
                            currentJobId = msg.JobId;
                            String ip = msg.IP;
                            Object dataLAN;
                            if (msg.dataBlocks != null)
                            {
                                dataLAN = msg.dataBlocks;
                            }
                            else
                            {
                                dataLAN = msg.dataBlock;
                            }

                            LANSendData(ip, dataLAN, msg.SMLInternMsgDelay);
                            break;
                        }
                    case eCommandID.Cmd_MODEM_SendData:
                        {
                            currentJobId = msg.JobId;
                            // The port in the message is ignored; data always goes to the port
                            // held in CommonResources.modemComPort.
                            String comPortS = CommonResources.modemComPort;
                            Object dataMODEM;
                            if (msg.dataBlocks != null)
                            {
                                dataMODEM = msg.dataBlocks;
                            }
                            else
                            {
                                dataMODEM = msg.dataBlock;
                            }

                            MODEMSendData(comPortS, dataMODEM, msg.SMLInternMsgDelay);
                            break;
                        }

                      // Only dataBlock is sent and dataBlocks is ignored. A null dataBlock throws
                      // on Length and is swallowed by the catch.
                      case eCommandID.Cmd_UDP_SendData:
                        {
                            currentJobId = msg.JobId;
                            UDPSendData(msg.dataBlock, msg.dataBlock.Length);
                            break;
                        }

					case eCommandID.Cmd_IPT_PushTargetRegisterRequest:
						string deviceName = msg.sData;
						string pushTargetName = msg.sData1;
						// Without a master login the command is answered with response 0 and
						// channel 0, which clears pushTargetRegistered and posts the notification.
						if (masterConnected)
						{
							IPT_PushTargetRegisterRequest(deviceName, pushTargetName);
						}
						else
						{
							OnIPTPushTargetRegisterResponse(deviceName, 0, 0);
						}
						break;
					case eCommandID.Cmd_IPT_PushTargetDeregisterRequest:
						string deviceName2 = msg.sData;
						string pushTargetName2 = msg.sData1;
						// Without a master login, success (1) is reported without a request.
						if (masterConnected)
						{
							IPT_PushTargetDeRegisterRequest(deviceName2, pushTargetName2);
						}
						else
						{
							OnIPTPushTargetDeregisterResponse(deviceName2, 1, pushTargetName2);
						}
						break;

                    case eCommandID.Cmd_UDP_CreateConnection:
                        {
                            registerDevUDP();
                        }
                        break;

                    case eCommandID.Cmd_UDP_CloseConnection:
                        {
                            deregisterDevUDP();
                        }
                        break;
				}
	        }
			catch (Exception e)
			{
				// The message is dropped silently; callers receive no error notification.
				return;
			}
		}

		/// <summary>
		/// Rebuilds the device object for the name, stores the protocol choice for all later IPT
		/// calls, then starts the login. The outcome reaches the controller only through the
		/// OnIptLoggedIn callback; a false result from the login call just ends the method.
		/// </summary>
		public void IPT_LogIn(String sDeviceName, String sPassword, String sServerIP, int iServerPort, iProtocolUsage iProtocolUsages, iProtocolUsage iLogInUsage)
		{
            // Unhook, remove, register: the order ensures the new object is the only one for this
            // name and the old one no longer calls back into this instance.
            this.deregisterDevIPT(sDeviceName);
            IPTClientDevObjs.Remove(sDeviceName);
            this.registerDevIPT(sDeviceName);
            this.iProtocolUsages = iProtocolUsages;
            this.iLogInUsage = iLogInUsage;
            bool login;
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {

                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        // The plain-text path logs in with the shared ClientDevObj, not the gate
                        // object looked up above. That object has no logged-in handler, so
                        // masterConnected is not set by this path.
                        login = this.ClientDevObj.SCD_LogIn(sServerIP, iServerPort, sDeviceName, sPassword, DEVICEID);
                        if (login != true)
                        {
                            return;
                        }
                        break;
                    case iProtocolUsage.IP_Cmd_SSL:
                        // This switch reads the parameter, which shadows the field of the same
                        // name.
                        switch (iLogInUsage)
                        {
                            case iProtocolUsage.IPT_Public:

                                login = iptDev.SCD_IPT_Public_LogIn(sServerIP, iServerPort, sDeviceName, sPassword, DEVICEID);
								if (login != true)
								{
									return;
								}
                                break;

                            case iProtocolUsage.IPT_Scrambled:

                                login = iptDev.SCD_IPT_Scrambled_LogIn(sServerIP, iServerPort, sDeviceName, sPassword, DEVICEID);
								if (login != true)
								{
									return;
								}
                                break;
                        }
                        break;
                }
            }
		}

		/// <summary>
		/// Sets masterConnected from success, raises the event, and calls IPT_Logout for the device
		/// when login failed. It then posts Ntf_IPT_Login with the new address flag and text, and
		/// publishes the flag to CommonInterface. Handlers of the event already see the updated
		/// flag.
		/// </summary>
		private void OnIptLoggedIn(bool success, bool newAddress, String newAddressString, TSC3.TscDevice device) {
			if (success)
			{
				masterConnected = true;
			}
			else
			{
				masterConnected = false;
			}
			if (IPTLogedIn != null)
			{
				IPTLogedIn(success, device.device_properties.devicename);
			}
			if (!success)
			{
				// A failed login is followed by a logout and close for that name, using the
				// protocol stored in iProtocolUsages.
				IPT_Logout(device.device_properties.devicename);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_IPT_Login);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = success;
				myMsg.bData1 = newAddress;
				myMsg.sData = newAddressString;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
			CommonInterface.IPTMasterConnected(masterConnected);
		}

		/// <summary>
		/// Session end clears all four IPT flags, because the client link, push target and push
		/// channel depend on the session. LAN and modem flags are left as they are.
		/// </summary>
		private void OnIptClosed(TSC3.TscDevice device)
		{
			masterConnected = false;
			clientConnected = false;
			pushTargetRegistered = false;
			pushChannelOpened = false;
			if (IPTClosed != null)
			{
				IPTClosed(device.device_properties.devicename);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_IPT_ClosingConnection);
				myMsg.SourceAddr = this.Address;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
			CommonInterface.IPTMasterConnected(masterConnected);
		}

		/// <summary>
		/// Returns true only when the name is known and the logout call for the stored protocol
		/// succeeds. The entry and its handlers stay registered; the next IPT_LogIn for the name
		/// replaces them.
		/// </summary>
		public bool IPT_Logout(String sDeviceName)
		{
            bool ok = false;

            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {
                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        ok = this.ClientDevObj.SCD_LogOutAndClose();
						if (!ok)
						{
							return false;
						}
                        break;
                    case iProtocolUsage.IP_Cmd_SSL:
                        ok = iptDev.SCD_IPT_LogOutAndClose();

						if (!ok)
						{
							return false;
						}
                        break;
                }
            }

			return ok;
		}

		/// <summary>
		/// Sends over the established client link only while clientConnected is true. Strings
		/// become one byte per char, keeping the low 8 bits, plus one trailing zero byte: "AB"
		/// becomes {0x41, 0x42, 0x00} with length 3. Byte arrays and ArrayLists are passed through.
		/// Any exception is swallowed and nothing is reported.
		/// </summary>
		public void IPTSendData(String sDeviceName, Object data, int delay)
		{
            CommonInterface.DataSendNotify();
            SimSClientDevIPT iptDev;
            Object nextChunk = data;
            Object dataRest = null;
            try
            {
                if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
                {
                    try
                    {
                        if (clientConnected)
                        {

                            switch (iProtocolUsages)
                            {
                                case iProtocolUsage.IP_Cmd_PlainText:
                                    if (nextChunk is String)
                                    {
                                        byte[] buff = new byte[((String)nextChunk).Length + 1];
                                        for (int i = 0; i < ((String)nextChunk).Length; i++)
                                        {
                                            buff[i] = (byte)((String)nextChunk)[i];
                                        }
                                        this.ClientDevObj.SendDataByInterMsgDelay(buff, buff.Length, delay);
                                    }
                                    else if (nextChunk is byte[])
                                    {
                                        byte[] buff = (byte[])nextChunk;
                                        this.ClientDevObj.SendDataByInterMsgDelay(buff, buff.Length, delay);
                                    }
                                    else if (data is ArrayList)
                                    {
                                        this.ClientDevObj.SendDataByInterMsgDelay((ArrayList)data, delay);
                                    }
                                    break;
                                case iProtocolUsage.IP_Cmd_SSL:
                                    if (nextChunk is String)
                                    {
                                        byte[] buff = new byte[((String)nextChunk).Length + 1];
                                        for (int i = 0; i < ((String)nextChunk).Length; i++)
                                        {
                                            buff[i] = (byte)((String)nextChunk)[i];
                                        }
                                        iptDev.SendDataByInterMsgDelay(buff, buff.Length, delay);
                                    }
                                    else if (nextChunk is byte[])
                                    {
                                        byte[] buff = (byte[])nextChunk;
                                        iptDev.SendDataByInterMsgDelay(buff, buff.Length, delay);
                                    }
                                    else if (data is ArrayList)
                                    {
                                        iptDev.SendDataByInterMsgDelay((ArrayList)data, delay);
                                    }
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (dataRest != null)
                {
                    IPTSendData(sDeviceName, dataRest, delay);
                }
            }
            catch
            {
            }
		}

		/// <summary>
		/// Sends a connect request to the client over the stored protocol. The outcome arrives
		/// later through OnIPTClientOpenResponse; the request's return value only ends the method.
		/// </summary>
		public void IPTConnectToClient(String sDeviceName, String clientName, String sNumberToCall)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {

                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        bool ok = this.ClientDevObj.SCD_ConnectRequest(clientName, sNumberToCall);
                        if (ok != true)
                        {
                            return;
                        }
                        break;

                    case iProtocolUsage.IP_Cmd_SSL:
                        ok = iptDev.SCD_ConnectRequest(clientName, sNumberToCall);
                        break;
                }
            }
		}

		/// <summary>
		/// Asks the gateway to close the client link; the result comes back through
		/// OnIPTClientCloseResponse.
		/// </summary>
		public void IPTDisconnectFromClient(String sDeviceName)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {

                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        bool ok = this.ClientDevObj.SCD_DisconnectRequest();
                        if (ok != true)
                        {
                            return;
                        }
                        break;

                    case iProtocolUsage.IP_Cmd_SSL:
                        ok = iptDev.SCD_DisconnectRequest();
                        break;
                }
            }
		}

		/// <summary>
		/// Shared receive handler for the plain-text object and every gate object. Ntf_ReceivedData
		/// carries the message type in sData, the device name in sData1, the client it is connected
		/// to in sData2 and the count in iData. The whole buffer is attached as received, with the
		/// count kept separately.
		/// </summary>
		private void IPTReceiveDataWrite(string MsgType, byte[] buff, int count, TSC3.TscDevice device)
		{
            CommonInterface.DataReceiveNotify();
            if (IPTDevReceiveDataWrite != null)
            {
                IPTDevReceiveDataWrite(buff, count, device.device_properties.devicename, device.getClientConnectTo());
            }
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_ReceivedData);
				myMsg.SourceAddr = this.Address;
				myMsg.JobId = currentJobId;
				myMsg.dataBlock = buff;
                myMsg.sData = MsgType;
                myMsg.sData1 = device.device_properties.devicename;
                myMsg.sData2 = device.getClientConnectTo();
				myMsg.iData = count;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		/// <summary>
		/// Log lines from gate objects are discarded.
		/// </summary>
		private void IPTLogWrite(string Msg)
		{
		}

		/// <summary>
		/// Only state 1 counts as open; any other value clears clientConnected. The notification
		/// carries the resulting flag, not the raw state. OnRecvMsg also calls this directly with
		/// 1.
		/// </summary>
		private void OnIPTClientOpenResponse(String clientName, String sNumberToCall, int openState)
		{
			if (openState == 1)
			{
				clientConnected = true;
			}
			else
			{
				clientConnected = false;
			}
			if (IPTClientOpenResponse != null)
			{
				IPTClientOpenResponse(clientName, sNumberToCall, openState);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_ConnectionToIPTClient);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = clientConnected;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		/// <summary>
		/// Close started by the remote side: the flag is cleared first, so bData is always true
		/// here.
		/// </summary>
		private void OnIPTClientCloseRequest(String clientName, String sNumberToCall)
		{
			clientConnected = false;
			if (IPTClientCloseRequest != null)
			{
				IPTClientCloseRequest(clientName, sNumberToCall);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_DisconnectFromIPTClient);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = !clientConnected;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		/// <summary>
		/// A state other than 1 leaves clientConnected as it was. bData therefore says whether the
		/// link is now down: closeState 0 on an open link posts bData false.
		/// </summary>
		private void OnIPTClientCloseResponse(String clientName, String sNumberToCall, int closeState)
		{
			if (closeState == 1)
			{
				clientConnected = false;
			}
			if (IPTClientCloseResponse != null)
			{
				IPTClientCloseResponse(clientName, sNumberToCall, closeState);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_DisconnectFromIPTClient);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = !clientConnected;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		/// <summary>
		/// Only the SSL path registers a push target; the target name is sent with two fixed string
		/// arguments.
		/// </summary>
		private void IPT_PushTargetRegisterRequest(String sDeviceName, String sPushTargetName)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {
                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        return;

                    case iProtocolUsage.IP_Cmd_SSL:
                        iptDev.SCD_IPT_PushTargetRegisterRequest(sPushTargetName, "1", "65500");
                        break;
                }
            }
		}

		/// <summary>
		/// Response 1 marks the target registered and anything else clears the flag. The
		/// notification carries the raw response in iData and the channel in lData.
		/// </summary>
		private void OnIPTPushTargetRegisterResponse(String sDeviceName, int response, long channelNumber)
		{
			if (response == 1)
			{
				pushTargetRegistered = true;
			}
			else
			{
				pushTargetRegistered = false;
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_IPT_PushTargetRegisterResponse);
				myMsg.SourceAddr = this.Address;
				myMsg.iData = response;
				myMsg.lData = channelNumber;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		private void IPT_PushTargetDeRegisterRequest(String sDeviceName, String sPushTargetName)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {
                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        return;

                    case iProtocolUsage.IP_Cmd_SSL:
                        iptDev.SCD_IPT_PushTargetDeRegisterRequest(sPushTargetName);
                        break;
                }
            }
		}

		/// <summary>
		/// Only a response of 1 clears the flag; no event is raised and no notification is posted.
		/// </summary>
		private void OnIPTPushTargetDeregisterResponse(String sDeviceName, int response, String sPushTargetName)
		{
			if (response == 1)
			{
				pushTargetRegistered = false;
			}
		}

		/// <summary>
		/// Posts the block with its length taken from dataBlock.Length, not from ArraySize, and the
		/// source ID in iData1. Status, block number, channel number and sequence are not
		/// forwarded. No event is raised and the pushChannelOpened flag is not consulted.
		/// </summary>
		public void OnPushDataReceived(int status, int blockNumber, long channelNumber, int dataSourceId, int ArraySize, byte[] dataBlock, byte Seq)
		{
            CommonInterface.DataReceiveNotify();

            if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_IPT_ReceivedPushData);
				myMsg.SourceAddr = this.Address;
				myMsg.dataBlock = dataBlock;
				myMsg.iData = dataBlock.Length;
                myMsg.iData1 = dataSourceId;
                msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

		/// <summary>
		/// Hooked to CommonInterface's open request; the answer arrives through
		/// OnPushChannelOpenResponse. The target name, device name and DEVICEID are sent with fixed
		/// version and option strings.
		/// </summary>
		public void PushChannelOpenRequest(String sDeviceName, String sPushTargetName)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {
                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        return;

                    case iProtocolUsage.IP_Cmd_SSL:
                        int status = 0;
                        iptDev.SCD_IPT_PushChannelOpenRequest(sPushTargetName, sDeviceName, "1", "1.001", DEVICEID, "30", ref status);
                        break;
                }
            }
		}

		/// <summary>
		/// Updates pushChannelOpened from response 1. Raises the event with the packet and window
		/// sizes, then forwards to CommonInterface without those two sizes.
		/// </summary>
		public void OnPushChannelOpenResponse(String sDeviceName, int response, int targetCount, int status, int maxPacketSize, int maxWindowSize, int dataSourceId, long channelNumber, byte Seq)
		{
			if (response == 1)
			{
				pushChannelOpened = true;
			}
			else
			{
				pushChannelOpened = false;
			}
			if (IPTPushChannelOpenResponse != null)
			{
				IPTPushChannelOpenResponse(sDeviceName, response, targetCount, status, maxPacketSize, maxWindowSize, dataSourceId, channelNumber);
			}
			CommonInterface.IPTPushChannelOpenResponse(sDeviceName, response, targetCount, status, dataSourceId, channelNumber);
		}

		/// <summary>
		/// Closes the channel number held by the device object, not one given by the caller.
		/// </summary>
		public void PushChannelCloseRequest(String sDeviceName)
		{
            SimSClientDevIPT iptDev;
            if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
            {
                switch (iProtocolUsages)
                {
                    case iProtocolUsage.IP_Cmd_PlainText:
                        return;

                    case iProtocolUsage.IP_Cmd_SSL:
                        string channelNumber = iptDev.PushChannelNumber.ToString();
                        iptDev.SCD_IPT_PushChannelCloseRequest(channelNumber);
                        break;
                }
            }
		}

		/// <summary>
		/// Only response 1 clears the flag; the event and the CommonInterface notice are sent
		/// either way.
		/// </summary>
		public void OnPushChannelCloseResponse(String sDeviceName, int response, long pushChannelNumber, byte Seq)
		{
			if (response == 1)
			{
				pushChannelOpened = false;
			}

			if (IPTPushChannelCloseResponse != null)
			{
				IPTPushChannelCloseResponse(sDeviceName, response, pushChannelNumber);
			}
			CommonInterface.IPTPushChannelCloseResponse(sDeviceName, response, pushChannelNumber);
		}

		/// <summary>
		/// A close started by the device clears the flag unconditionally before anyone is told.
		/// </summary>
		public void OnPushChannelDevCloseRequest(String sDeviceName, long pushChannelNumber, byte Seq)
		{
			pushChannelOpened = false;
			if (IPTPushChannelCloseRequest != null)
			{
				IPTPushChannelCloseRequest(sDeviceName, pushChannelNumber);
			}
			CommonInterface.IPTPushChannelDevCloseRequest(sDeviceName, pushChannelNumber);
		}

		/// <summary>
		/// Entry point hooked to CommonInterface's push data request; block numbering starts at 1.
		/// </summary>
		public void PushDataTransferReq(String sDeviceName, object data, int delay)
		{
			int blockNumber = 1;
            PushDataTransferReq(sDeviceName, data, delay, ref blockNumber);
        }

        /// <summary>
        /// Splits the data into packets of the target's packet size and sends each with a rising
        /// block number. It recurses once per remaining packet, using delay 0 after the first. With
        /// packet size 100 and 250 bytes: block 1 gets 100 bytes, block 2 gets 100 and block 3 gets
        /// 50. Exceptions are swallowed, so a failure silently drops the remaining packets.
        /// </summary>
        private void PushDataTransferReq(String sDeviceName, object data, int delay, ref int blockNumber)
        {
            CommonInterface.DataSendNotify();
            Object nextChunk = data;
            Object dataRest = null;
            try
            {
                SimSClientDevIPT iptDev;
                if (IPTClientDevObjs.TryGetValue(sDeviceName, out iptDev))
                {
                    switch (iProtocolUsages)
                    {
                        case iProtocolUsage.IP_Cmd_PlainText:
                            return;

                        case iProtocolUsage.IP_Cmd_SSL:
                            byte[] buff = null;
                            if (nextChunk is String)
                            {
                                buff = new byte[((String)nextChunk).Length + 1];
                                ASCIIEncoding enc = new ASCIIEncoding();
                                // GetBytes replaces the buffer allocated above. ASCIIEncoding
                                // turns non-ASCII chars into '?', and unlike IPTSendData no
                                // trailing zero byte is added.
                                buff = enc.GetBytes((String)nextChunk);

                            }
                            else if (nextChunk is byte[])
                            {
                                buff = (byte[])nextChunk;
                            }
                            else if (data is ArrayList)
                            {
                                // Each chunk raises blockNumber before its recursive call, so from
                                // the public entry point a list's first chunk goes out as block 2
                                // and the second as block 3. buff stays null, so only the chunks
                                // are sent.
                                ArrayList dataChunks = (ArrayList)data;
                                foreach (byte[] chunk in dataChunks)
                                {
                                    blockNumber++;
                                    this.PushDataTransferReq(sDeviceName, chunk, delay, ref blockNumber);
                                }
                            }
                            else
                            {
                                return;
                            }

                            if (buff != null)
                            {
                                int packetSize = iptDev.CurrentTargetPaketSize;
                                // With a packet size of zero or less nothing is sent and dataRest
                                // stays null, so the data is dropped.
                                if (packetSize > 0)
                                {
                                    byte[] actual;
                                    if (buff.Length > packetSize)
                                    {
                                        actual = new byte[packetSize];
                                        System.Buffer.BlockCopy(buff, 0, actual, 0, actual.Length);
                                        dataRest = new byte[buff.Length - actual.Length];
                                        System.Buffer.BlockCopy(buff, actual.Length, (byte[])dataRest, 0, ((byte[])dataRest).Length);
                                    }
                                    else
                                    {
                                        actual = buff;
                                        dataRest = null;
                                    }

                                    if (buff != null)
                                    {
                                        int length = actual.Length;
                                        // The channel and source fields are both filled from the
                                        // device's PushChannelNumber. The acknowledgement request
                                        // is fixed at "1" and the sequence is left null.
                                        String channelNumber = iptDev.PushChannelNumber.ToString();
                                        String source = iptDev.PushChannelNumber.ToString();
                                        String ackRequest = "1";
                                        String block = blockNumber.ToString();
                                        String sequence = null;
                                        iptDev.SendPushDataByInterMsgDelay(actual, length, channelNumber, source, ackRequest, block, sequence, delay);
                                    }
                                }
                            }
                            break;
                    }
                }

                // The rest is sent by recursion, so the stack depth grows with the data length
                // divided by the packet size.
                if (dataRest != null)
                {
                    blockNumber++;
                    this.PushDataTransferReq(sDeviceName, dataRest, 0, ref blockNumber);
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Rebuilds the Lan object for the IP; the old one is unhooked but not disconnected here.
        /// The connect result arrives through OnLanConnected.
        /// </summary>
        public void LAN_Connect(String sServerIP, int iServerPort, bool useSSL)
        {
            this.deregisterDevLAN(sServerIP);
            LANClientDevObjs.Remove(sServerIP);
            this.registerDevLAN(sServerIP, useSSL);
            Lan lan;
            if (LANClientDevObjs.TryGetValue(sServerIP, out lan))
            {
                if (!lan.Connected)
            	{
                    lan.LAN_ConnectToTcpServer(sServerIP, iServerPort, useSSL);
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown IP. The entry stays in the dictionary and the close is
        /// reported through OnLanClosed.
        /// </summary>
        public void LAN_Disconnect(String sServerIP, int iServerPort)
        {
            Lan lan;
            if (LANClientDevObjs.TryGetValue(sServerIP, out lan))
            {
                lan.LAN_DisconnectFromTcpServer(sServerIP, iServerPort);
            }
        }
        
        /// <summary>
        /// The device is cast to xClient for its IP and port only when the event has subscribers.
        /// The posted notification carries just the success flag.
        /// </summary>
        private void OnLanConnected(bool success, TSC3.TscDevice device)
		{
            if (success)
            {
                lanConnected = true;
            }
            else
            {
                lanConnected = false;
            }
            if (LANConnected != null)
			{
                xClient lanDevice = (xClient)device;
                LANConnected(lanDevice.IP, lanDevice.Port, success);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_Connection_LAN);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = success;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

        /// <summary>
        /// Clears the shared LAN flag whichever server closed.
        /// </summary>
        private void OnLanClosed(TSC3.TscDevice device)
		{
            lanConnected = false;
            if (LANDisconnected != null)
			{
                xClient lanDevice = (xClient)device;
                LANDisconnected(lanDevice.IP, lanDevice.Port);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_LAN_Disconnected);
				myMsg.SourceAddr = this.Address;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}
        
        /// <summary>
        /// Sends only when the IP is known and its Lan object reports Connected. Strings get the
        /// same per-char conversion and trailing zero byte as IPTSendData. Exceptions from sending
        /// are swallowed.
        /// </summary>
        public void LANSendData(String serverIP, Object data, int delay)
        {
            CommonInterface.DataSendNotify();
            Lan lan;
            if (LANClientDevObjs.TryGetValue(serverIP, out lan))
            {
                try
                {
                    if (lan.Connected)
                    {
                        if (data is String)
                        {
                            byte[] buff = new byte[((String)data).Length + 1];
                            for (int i = 0; i < ((String)data).Length; i++)
                            {
                                buff[i] = (byte)((String)data)[i];
                            }
                            lan.SendDataByInterMsgDelay(buff, buff.Length, delay);
                        }
                        else if (data is byte[])
                        {
                            byte[] buff = (byte[])data;
                            lan.SendDataByInterMsgDelay(buff, buff.Length, delay);
                        }
                        else if (data is ArrayList)
                        {
                            lan.SendDataByInterMsgDelay((ArrayList)data, delay);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Unlike the IPT version, the notification carries neither the device name nor the message
        /// type, only the job ID, buffer and count.
        /// </summary>
        private void OnLANClient_LANDataReceived(byte[] buff, int count, TSC3.TscDevice device)
		{
            CommonInterface.DataReceiveNotify();
            xClient lanDevice = (xClient)device;
            if (LANReceiveDataWrite != null)
            {
                LANReceiveDataWrite(buff, count, lanDevice.IP, lanDevice.Port);
            }

			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_ReceivedData);
				myMsg.SourceAddr = this.Address;
				myMsg.JobId = currentJobId;
				myMsg.dataBlock = buff;
				myMsg.iData = count;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}
        
        /// <summary>
        /// The connector is built with the previous comStructure (null on the first call). The new
        /// settings are built next and handed to the connector before the port is opened, so this order
        /// has to stay.
        /// </summary>
        public void MODEM_Connect(String portName, int baudRate, int dataBits, Parity parity, StopBits stopbits, Handshake flowcontrol, String dialNumber)
		{
            // deregisterDevMODEM also starts closing the old port, so the new connector starts
            // from a released port.
            this.deregisterDevMODEM(portName);
            MODEMClientDevObjs.Remove(portName);
            this.registerDevMODEM(portName);

            comStructure = new ComStructure();
            comStructure.PortName = portName;
            comStructure.BaudRate = baudRate;
            comStructure.DataBits = dataBits;
            comStructure.Parity = parity;
            comStructure.StopBits = stopbits;
            comStructure.Handshake = flowcontrol;
            comStructure.DialNumber = dialNumber;

            SerialConnector serialConnector;
            if (MODEMClientDevObjs.TryGetValue(portName, out serialConnector))
            {
                // Kept in the field so MODEM_Disconnect and MODEMSendData can reach the same
                // connector.
                this.serialConnector = serialConnector;
                this.serialConnector.comStructure = this.comStructure;
                // Opening runs asynchronously; success or failure comes back through
                // OnModemConnected.
                this.serialConnector.CreateAndOpenSerialPort_ASynch();
            }
		}

        /// <summary>
        /// Sets modemConnected from success, raises the event with the response text, then posts
        /// Ntf_Connection_MODEM with the success flag.
        /// </summary>
        private void OnModemConnected(bool success, String responseText, String comPort)
		{
            if (success)
            {
                modemConnected = true;
            }
            else
            {
                modemConnected = false;
            }

            if (MODEMConnected != null)
			{
				MODEMConnected(comPort, responseText, success);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_Connection_MODEM);
				myMsg.SourceAddr = this.Address;
				myMsg.bData = success;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

        /// <summary>
        /// Also called directly by MODEM_Disconnect, not only by the connector's callback.
        /// </summary>
        private void OnModemClosed(String comPort)
		{
            modemConnected = false;
            if (MODEMDisconnected != null)
			{
				MODEMDisconnected(comPort);
			}
			if (msgCtrl != null)
			{
				Msg myMsg = new Msg(eCommandID.Ntf_Modem_Disconnected);
				myMsg.SourceAddr = this.Address;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

        /// <summary>
        /// Writes the port name into the last settings object, which the connector already holds.
        /// It then starts the asynchronous close and reports the modem closed at once, without
        /// waiting for the port to close. An unknown port does nothing.
        /// </summary>
        public void MODEM_Disconnect(String comPort)
		{
            this.comStructure.PortName = comPort;

            SerialConnector serialConnector;
            if (MODEMClientDevObjs.TryGetValue(comPort, out serialConnector))
            {
                this.serialConnector = serialConnector;
                this.serialConnector.comStructure = this.comStructure;

                this.serialConnector.CloseSerialPort_ASynch();
                this.OnModemClosed(comPort);
            }
		}

        /// <summary>
        /// TryGetValue writes straight into the serialConnector field, so this call replaces the
        /// connector used by later modem calls. Data goes out only while that connector reports
        /// Connected, with the same string conversion as the other send methods. Exceptions are
        /// swallowed.
        /// </summary>
        public void MODEMSendData(String comPort, Object data, int delay)
        {
            CommonInterface.DataSendNotify();
            if (MODEMClientDevObjs.TryGetValue(comPort, out this.serialConnector))
            {
                try
                {
                    if (this.serialConnector.Connected)
                    {
                        if (data is String)
                        {
                            byte[] buff = new byte[((String)data).Length + 1];
                            for (int i = 0; i < ((String)data).Length; i++)
                            {
                                buff[i] = (byte)((String)data)[i];
                            }
                            this.serialConnector.SendDataByInterMsgDelay(buff, buff.Length, delay);
                        }
                        else if (data is byte[])
                        {
                            byte[] buff = (byte[])data;
                            this.serialConnector.SendDataByInterMsgDelay(buff, buff.Length, delay);
                        }
                        else if (data is ArrayList)
                        {
                            this.serialConnector.SendDataByInterMsgDelay((ArrayList)data, delay);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Posts Ntf_ReceivedData with the current job ID, in the same shape as LAN data.
        /// </summary>
        private void OnMODEMDataReceived(byte[] buff, int count, String comPort)
		{
            CommonInterface.DataReceiveNotify();
            if (MODEMReceiveDataWrite != null)
            {
                MODEMReceiveDataWrite(buff, count, comPort);
            }

			if (msgCtrl != null)
			{
                Msg myMsg = new Msg(eCommandID.Ntf_ReceivedData);
                myMsg.SourceAddr = this.Address;
                myMsg.JobId = currentJobId;
                myMsg.dataBlock = buff;
                myMsg.iData = count;
				msgCtrl.PostMsg(myMsg, ControllerID);
			}
		}

        /// <summary>
        /// Without a broadcast object the data is dropped, although the send notice has already
        /// been given.
        /// </summary>
        private void UDPSendData(byte[] buffer, int count)
        {
            CommonInterface.DataSendNotify();
            if (BroadcastObj != null)
            {
                BroadcastObj.Send(buffer, count);
            }
        }

        private void UDP_Broadcast_UDPDataReceived(byte[] buff, int count, System.Net.IPEndPoint remoteIP)
        {
            CommonInterface.DataReceiveNotify();
            // Copies exactly count bytes, so the posted block's length equals the received count.
            // The sender's address goes into sData as text; its port is not passed on.
            byte[] dataBuffer = new byte[count];
            System.Buffer.BlockCopy(buff, 0, dataBuffer, 0, count);

            if (msgCtrl != null)
            {
                Msg myMsg = new Msg(eCommandID.Ntf_UDP_ReceivedData);
                myMsg.SourceAddr = this.Address;
                myMsg.dataBlock = dataBuffer;
                myMsg.sData = remoteIP.Address.ToString();
                msgCtrl.PostMsg(myMsg, ControllerID);
            }
        }
    }
}
