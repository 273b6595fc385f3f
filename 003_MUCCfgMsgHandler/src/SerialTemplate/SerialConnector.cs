/*
 * Drives a modem over a serial port with AT commands: it opens the port with the settings from a
 * ComStructure, optionally sends an init string, dials with ATD or ATDT, and then parses the
 * modem's text reply to decide whether the call connected. Until Connected is set, incoming text
 * is collected in dataToReceive, shown to the GUI through the MsgController and matched against
 * CONNECT, NO CARRIER, ERROR and BUSY. After that, raw bytes go straight to MODEMDataReceived
 * subscribers. Open and close can run on a worker thread, and a carrier drop or a late hang-up
 * reply raises MODEMDisconnected.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Text;
using System.Threading;
using MUCCfgMsgHandler;
using CommonData;
using System.Text.RegularExpressions;


namespace SerialTemplate
{
    public class SerialConnector : DataQueue
    {
        /// <summary>
        /// Raised when a dial attempt ends: success is true after a CONNECT reply, otherwise false
        /// with the reply text, an exception stack trace or null; comPort is the PortName from
        /// comStructure.
        /// </summary>
        public delegate void MODEMConnectDelegate(bool success,
            string responseText, string comPort);

        /// <summary>
        /// Carries raw bytes read once the connection is up; count always equals the buffer length
        /// here.
        /// </summary>
        public delegate void MODEMDataReceivedDelegate(byte[] buff, int count,
            string comPort);

        public delegate void MODEMDisconnectedDelegate(string comPort);

        /// <summary>
        /// Die SerialPort-Instanz.
        /// </summary>
        private SerialPort serialPort;

        /// <summary>
        /// Read when the port is created, when the dial command is built and on every event raise,
        /// so it must be set before CreateAndOpenSerialPort runs.
        /// </summary>
        public ComStructure comStructure = null;

        /// <summary>
        /// Gibt an, ob ein Disposing stattgefunden hat.
        /// </summary>
        bool isDisposed = false;

        /// <summary>
        /// Gibt an, ob über die aktuelle SerialPort-Instanz eine Verbindung besteht.
        /// </summary>
        public bool Connected = false;

        /// <summary>
        /// Set when a connection that was Connected gets closed; the reply parser then treats NO
        /// CARRIER, ERROR or BUSY as a disconnect instead of a failed dial. Cleared when a new dial
        /// starts and when MODEMConnected is raised.
        /// </summary>
        public bool ConnectionLost = false;

        /// <summary>
        /// Backing delegates for the events below; the add and remove accessors are Synchronized,
        /// so subscriptions from different threads are serialized on this instance.
        /// </summary>
        private MODEMConnectDelegate modemConnected;
        private MODEMDisconnectedDelegate modemDisconnected;
        private MODEMDataReceivedDelegate modemDataReceived;

        public event MODEMConnectDelegate MODEMConnected
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { modemConnected += value; }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { modemConnected -= value; }
        }

        public event MODEMDisconnectedDelegate MODEMDisconnected
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { modemDisconnected += value; }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { modemDisconnected -= value; }
        }

        public event MODEMDataReceivedDelegate MODEMDataReceived
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { modemDataReceived += value; }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { modemDataReceived -= value; }
        }

        /// <summary>
        /// A modem reply counts as complete once this carriage return appears in the collected
        /// text.
        /// </summary>
        static private readonly string breakCondition = "\r";
        /// <summary>
        /// Gathers reply text across DataReceived calls before the connection is up; emptied only
        /// after a reply containing a carriage return has been handled.
        /// </summary>
        private string dataToReceive = String.Empty;

        MsgController msgCtrl = null;

        /// <summary>
        /// Only stores its arguments; no port exists until CreateAndOpenSerialPort runs. When
        /// msgCtrl is null, replies are not forwarded to the GUI.
        /// </summary>
        public SerialConnector(
            ComStructure comStructure, MsgController msgCtrl)
            : base("Lan")
        {
            this.msgCtrl = msgCtrl;
            // Comstructure

            this.comStructure = comStructure;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~SerialConnector()
        {
            Dispose(false);
        }

        /// <summary>
        /// The port is closed and disposed at most once, guarded by isDisposed, while the Connected
        /// and ConnectionLost update runs on every call.
        /// </summary>
        protected virtual void Dispose(bool disposed)
        {
            if (!isDisposed)
            {
                // entferne alle nicht benötigten Ressourcen
                if (serialPort != null)
                {
                    // schließe SerialPort falls noch geöffnet
                    serialPort.Close();
                    // dispose des unterliegenden Stream
                    serialPort.Dispose();
                    serialPort = null;
                }

                isDisposed = true;
            }
            if (Connected)
            {
                ConnectionLost = true;
            }
            Connected = false;
        }

        /// <summary>
        /// Worker running the last requested open or close; startWorker replaces it.
        /// </summary>
        System.Threading.Thread thread = null;

        public void CloseSerialPort_ASynch()
        {
            // An open worker still dialing is aborted, so that it neither meets the port while it is
            // closed nor opens it again after the close.
            startWorker("Close");
        }

        /// <summary>
        /// With no port present nothing is closed, but the flags are still updated.
        /// </summary>
        public void CloseSerialPort()
        {
            if (serialPort != null)
            {
                serialPort.Close();
                serialPort.Dispose();
                serialPort = null;
            }
            // ConnectionLost tells that a live connection was closed, until the next open clears
            // it.
            if (Connected)
            {
                ConnectionLost = true;
            }
            Connected = false;
        }

        public void CreateAndOpenSerialPort_ASynch()
        {
            startWorker("Open");
        }

        /// <summary>
        /// The job string selects the action in openOrCloseSerialPort: "Open" or "Close".
        /// </summary>
        private void startWorker(string job)
        {
            System.Threading.ParameterizedThreadStart starter = new 
                System.Threading.ParameterizedThreadStart(openOrCloseSerialPort);
            
            // Any open or close worker still running is aborted before a new one starts.
            if (thread != null)
            {
                // Aborting interrupts a worker mid-open or mid-close; the resulting exception
                // reaches the catch in openOrCloseSerialPort.
                thread.Abort();
            }
            thread = new System.Threading.Thread(starter);
            thread.Start(job);
        }

        /// <summary>
        /// Any parameter other than "Open" or "Close" does nothing. Exceptions from either call are
        /// caught and dropped, so failures surface only where CreateAndOpenSerialPort itself raises
        /// MODEMConnected.
        /// </summary>
        private void openOrCloseSerialPort(object parameter)
        {
            try
            {
                if (parameter is string && ((string)parameter == "Open"))
                {
                    CreateAndOpenSerialPort();
                }
                else if (parameter is string && ((string)parameter == "Close"))
                {
                    CloseSerialPort();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Steps in order: drop any old port, build a new one from comStructure, open it, hook pin
        /// and error events, send the optional init string and wait, then send the dial command.
        /// The outcome arrives later through readDataFromSerialPort or serialPort_PinChanged, not
        /// as a return value.
        /// </summary>
        public void CreateAndOpenSerialPort()
        {
            // Falls bereits eine serielle Port-Instanz vorhanden, schließe diese
            if (serialPort != null)
            {
                // Unhooked first so the old port's handler stops calling into this instance.
                serialPort.DataReceived -= new
                    SerialDataReceivedEventHandler(readDataFromSerialPort);
                serialPort.Close();
                serialPort.Dispose();
            }
            // A new dial does not count a reply as the hang-up of an earlier session.
            ConnectionLost = false;
            // Erstelle Port
            try
            {
                serialPort = new SerialPort(
                    comStructure.PortName,
                    comStructure.BaudRate,
                    comStructure.Parity,
                    comStructure.DataBits,
                    comStructure.StopBits);
            }
            catch (Exception ex)
            {
                // Without a port object there is nothing to dial with, so the attempt ends as a
                // failed connect carrying the stack trace.
                MODEM_Dev_OnConnected(false, ex.StackTrace);
                return;
            }
            serialPort.Handshake = comStructure.Handshake;
            serialPort.DtrEnable = true;
            serialPort.Encoding = Encoding.UTF8;
            serialPort.DataReceived += new 
                SerialDataReceivedEventHandler(readDataFromSerialPort);

            try
            {
                serialPort.Open();
                // Mono never raises DataReceived: a reader thread calls the same handler instead.
                if (Type.GetType("Mono.Runtime") != null)
                    new Thread(readSerialPortOnMono) { IsBackground = true }.Start(serialPort);

                // Pin and error handlers are hooked only after Open succeeded.
                serialPort.PinChanged += new SerialPinChangedEventHandler(serialPort_PinChanged);
                serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(serialPort_ErrorReceived);

                // The init string goes out before dialing, and the thread then sleeps
                // modemInitDelay milliseconds so the modem can answer before the dial command is
                // written.
                if (CommonResources.modemInit)
                {
                    string atInit = CommonResources.modemInitString;
                    // Each char is cast to one byte, so characters above 255 keep only their low
                    // byte.
                    byte[] dataInit = new byte[atInit.Length];
                    for (int i = 0; i < atInit.Length; i++)
                        dataInit[i] = (byte)atInit[i];
                    SendDataToSerialPort(dataInit, dataInit.Length);
                    System.Threading.Thread.Sleep(CommonResources.modemInitDelay);
                }

                byte[] data_AT;
                string sat_cmd;
                // ATDT asks for tone dialing, while ATD leaves the dial mode to the modem; for
                // example, DialNumber "123" gives "ATDT123" or "ATD123".
                if (CommonResources.modemToneDialing)
                {
                    sat_cmd = "ATDT" + comStructure.DialNumber;
                }
                else
                {
                    sat_cmd = "ATD" + comStructure.DialNumber;
                }                
                data_AT = new byte[sat_cmd.Length];
                for (int i = 0; i < sat_cmd.Length; i++)
                    data_AT[i] = (byte)sat_cmd[i];

                // Connected is still false here, so SendDataToSerialPort appends
                // Environment.NewLine as the command terminator.
                SendDataToSerialPort(data_AT, data_AT.Length);
            }
            catch (Exception ex)
            {
                MODEM_Dev_OnConnected(false, ex.StackTrace);
            }
        }

        void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// A drop of carrier detect ends the session: it is reported as a disconnect when
        /// Connected, otherwise as a failed dial with null text. Other pin changes are ignored.
        /// </summary>
        void serialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.CDChanged)
            {
                if (!serialPort.CDHolding)
                {
                    // Schliesse Verbindung
                    if (Connected)
                        MODEM_Dev_OnClosed();
                    else
                        MODEM_Dev_OnConnected(false, null);
                }
            }
        }

        /// <summary>
        /// Reagiert auf hereinkommende Daten auf dem SerialPort
        /// oder sonstige Ereignisse.
        /// </summary>
        /// <param name="sender">Sender des Events.</param>
        /// <param name="e">EventArgs.</param>
        private void readDataFromSerialPort(object sender,
            SerialDataReceivedEventArgs e)
        {
            try
            {
                String encoding = serialPort.Encoding.EncodingName;

                // Two modes: once connected, every available byte is forwarded; before that, the
                // text is gathered and parsed as a modem reply.
                if (Connected)
                {
                    // The buffer is sized to BytesToRead at the time of the call; bytes arriving
                    // later are picked up by the next event.
                    int receiveBufferSize = serialPort.BytesToRead;
                    byte[] dataBuff = new byte[(receiveBufferSize)];
                    serialPort.Read(dataBuff, 0, receiveBufferSize);
                    if (modemDataReceived != null)
                        modemDataReceived(dataBuff, receiveBufferSize,
                            comStructure.PortName);
                }
                // Warte kurz
                else
                {
                    // Sleeps modemConnectDelay milliseconds before reading so that more of the
                    // reply has arrived.
                    System.Threading.Thread.Sleep(
                        CommonResources.modemConnectDelay);
                    dataToReceive += serialPort.ReadExisting();

                    if (dataToReceive.Contains(breakCondition))
                    {
                        // CR recieved
                        string connectResp = string.Empty;
                        #region remove CRLF
                        // Trims one trailing CR or one trailing CR LF, otherwise keeps the text;
                        // for example, "\r\nCONNECT 9600\r" becomes "\r\nCONNECT 9600".
                        if ((dataToReceive.Length >= 1) && 
                            (dataToReceive[dataToReceive.Length - 1] == '\r'))
                        {
                            // remove CRLF
                            connectResp = dataToReceive.Substring(0,
                                (dataToReceive.Length - 1));
                        }
                        else if ((dataToReceive.Length >= 2) && 
                            (dataToReceive[dataToReceive.Length - 2] == '\r') &&
                             (dataToReceive[dataToReceive.Length - 1] == '\n'))
                            {
                                // remove CRLF
                                connectResp = dataToReceive.Substring(0,
                                    (dataToReceive.Length - 2));
                            }
                            else
                            {
                                connectResp = dataToReceive;
                            }
                        #endregion
                        // Each run of CR or LF becomes a line break followed by "->", and the text
                        // gets a leading "->" and a trailing CRLF. The Replace below then removes
                        // the empty line that a leading break produces. Trace: "\r\nCONNECT 9600"
                        // becomes "->\r\n->CONNECT 9600\r\n", then "->CONNECT 9600\r\n".
                        string sPattern = @"[\r\n]+";
                        string sReplacement = "\r\n->";
                        Regex oRegex = new Regex(sPattern);
                        connectResp = "->" + oRegex.Replace(connectResp
                            , sReplacement) + "\r\n";
                        connectResp = connectResp.Replace("->\r\n->", "->");
                        #region Benachrichtige die Kodiersoftware
                        if (msgCtrl != null)
                        {
                            // Every complete reply goes to the GUI_CONNECT target as a console
                            // message, whatever its outcome.
                            Msg msg = new Msg(eCommandID.Mux_Console_MsgAnzeigen);
                            msg.SourceAddr = "MsgHandler";
                            msg.sData = connectResp;
                            msgCtrl.PostMsg(msg, "GUI_CONNECT");
                        }
                        #endregion
                        // Matching is case-insensitive and by substring, tested in this order, so
                        // a reply that also holds a later keyword still counts as connected.
                        // Replies with none of the keywords are shown but change no state.
                        if (connectResp.ToUpper().Contains("CONNECT"))
                        {
                            MODEM_Dev_OnConnected(true, connectResp);
                        }
                        else if (connectResp.ToUpper().Contains("NO CARRIER"))
                        {
                            // With ConnectionLost set, the reply is taken as the end of the
                            // earlier session rather than a failed dial.
                            if (ConnectionLost)
                                MODEM_Dev_OnClosed();
                            else
                                MODEM_Dev_OnConnected(false, connectResp);
                        }
                        else if (connectResp.ToUpper().Contains("ERROR"))
                        {
                            if (ConnectionLost)
                                MODEM_Dev_OnClosed();
                            else
                                MODEM_Dev_OnConnected(false, connectResp);
                        }
                        else if (connectResp.ToUpper().Contains("BUSY"))
                        {
                            if (ConnectionLost)
                                MODEM_Dev_OnClosed();
                            else
                                MODEM_Dev_OnConnected(false, connectResp);
                        }
                        // Cleared only here, so a partial reply without CR waits in dataToReceive
                        // for the rest.
                        dataToReceive = String.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stands in on Mono for the DataReceived event of the given port until it is closed.
        /// </summary>
        private void readSerialPortOnMono(object port)
        {
            try
            {
                // Polls every 10 ms while the port is open and passes null event args, which the
                // handler never reads.
                while (((SerialPort)port).IsOpen)
                {
                    if (((SerialPort)port).BytesToRead > 0)
                        readDataFromSerialPort(port, null);
                    else
                        Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
                // The port was closed meanwhile.
            }
        }

        /// <summary>
        /// Concatinate a bunch of byte arrays to one
        /// </summary>
        /// <param name="byteStream">
        /// must be enumeration of byte[]
        /// </param>
        /// <returns>
        /// all byte arrays from byteStream as one byte array
        /// </returns>
        public byte[] ConcateByteArrays(ArrayList byteStream)
        {
            // Two passes: first sum the lengths, returning null at the first null element, then
            // copy each array in order. For example, {1,2} and {3} give {1,2,3}.
            int len = 0;
            foreach (byte[] bytes in byteStream)
            {
                if (bytes == null)
                    return null;

                len += bytes.Length;
            }
            byte[] buf = new byte[len];
            len = 0;
            foreach (byte[] bytes in byteStream)
            {
                for (int i = 0; i < bytes.Length; i++)
                    buf[len++] = bytes[i];
            }
            return buf;
        }

        /// <summary>
        /// Umrechnung von einem unsigned byte Array in einen HexString
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static string UnsignedByteArrayToHexString(byte[] arr)
        {
            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF"; an empty
            // array gives an empty string.
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                result.Append(((ulong)arr[i]).ToString("X").PadLeft(2, '0'));
            }
            return result.ToString();
        }

        /// <summary>
        /// Methode für den Datenversand via SerialPort                    
        /// </summary>
        /// <param name="DataBuffer">Byte-Array, dessen Inhalt über die serielle Schnittstelle versendet
        /// werden soll.</param>
        /// <param name="len">Anzahl der zu sendenden Bytes.</param>
        public override void OnSendData(byte[] DataBuffer, int len)
        {
            // Outgoing data from the base class goes out raw once connected; otherwise it is sent
            // as a command with a newline appended.
            SendDataToSerialPort(DataBuffer, len);
        }

        /// <summary>
        /// Dummy-Methode
        /// </summary>
        public override void OnPushData(byte[] DataBuffer, int len,
            string channelNumber, string sourceID, string status,
            string blockNumber, string pathToFileToSend)
        {
        }

        /// <summary>
        /// Methode für den Datenversand via SerialPort.
        /// </summary>
        /// <param name="dataToSendBuffer">Byte-Array, dessen Inhalt 
        /// über die serielle Schnittstelle versendet werden soll.</param>
        private void SendDataToSerialPort(byte[] dataToSendBuffer, int len)
        {
            // Once connected, bytes go out unchanged. Before that, the buffer is treated as an AT
            // command, and Environment.NewLine, encoded with the port's UTF-8 encoding, is
            // appended.
            if (Connected)
            {
                serialPort.Write(dataToSendBuffer, 0, len);
            }
            else
            {
                ArrayList byteStream = new ArrayList();
                byteStream.Add(dataToSendBuffer);
                string crLF = Environment.NewLine;
                Encoding encoding = serialPort.Encoding;
                byte[] data = encoding.GetBytes(crLF);
                byteStream.Add(data);
                byte[] bytesToSend = ConcateByteArrays(byteStream);
                serialPort.Write(bytesToSend, 0, bytesToSend.Length);
            }

        }

        private void MODEM_Dev_OnConnected(bool success, string responseText)
        {
            // State changes only when a MODEMConnected handler is subscribed; without one,
            // Connected keeps its value even after a CONNECT reply.
            if (modemConnected != null)
            {
                Connected = success;
                ConnectionLost = false;
                modemConnected(success, responseText, comStructure.PortName);
            }

        }

        private void MODEM_Dev_OnClosed()
        {
            // Likewise, Connected is only cleared when a MODEMDisconnected handler is attached.
            if (modemDisconnected != null)
            {
                Connected = false;
                modemDisconnected(comStructure.PortName);
            }

        }

    }

}
