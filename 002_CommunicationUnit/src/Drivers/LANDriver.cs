/*
 * Connects to a LAN server through MUCCfgMsgHandler.MessageHandler, driven by that handler's
 * events rather than by a socket of its own. Init calls LAN_Connect and blocks on an
 * AutoResetEvent until LANConnected fires or connectionTimeout passes. DataReceived splits
 * incoming text at CRLF into receivedMessages, and Receive polls that queue every 50 ms. DeInit
 * and OnDisconnected both end in deInit, which empties the queue and sets the state to Closed
 * under the queue lock, so a waiting reader sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CommunicationUnit.Drivers
{
    internal class LANDriver : IDriver
    {
        /// <summary>
        /// Polling step in milliseconds; Receive makes receiveTimeout / 50 polls, e.g. 1000 gives
        /// 20 polls.
        /// </summary>
        private const int CHECK_ANSWER_TIMEOUT = 50;
        
        private string serverIP;
        private int serverPort;
        private bool useSSL;
        private int receiveTimeout;
        private int connectionTimeout;

        private MUCCfgMsgHandler.MessageHandler msgHandler = new MUCCfgMsgHandler.MessageHandler();
        /// <summary>
        /// Holds CRLF-separated text pieces; DataReceived, the dequeue in Receive and deInit all
        /// lock on this object.
        /// </summary>
        private Queue<string> receivedMessages = new Queue<string>();
        
        private PortState state = PortState.Closed;

        public LANDriver(string serverIP, int serverPort, bool useSSL, int receiveTimeout, int connectionTimeout)
        {
            this.serverIP = serverIP;
            this.serverPort = serverPort;
            this.useSSL = useSSL;
            this.receiveTimeout = receiveTimeout;
            this.connectionTimeout = connectionTimeout;

            // Subscribed once for the object's lifetime, so data that arrives while Closed is
            // still queued; Init clears it after connecting.
            this.msgHandler.LANReceiveDataWrite += this.DataReceived;
        }

        /// <summary>
        /// Has no overall deadline: it ends on a match, on a TimeoutException from Receive, or when
        /// the state leaves Opened.
        /// </summary>
        public string ReceiveUntilContains(string[] entries, out int index)
        {
            //wait until some data are received
            StringBuilder data = new StringBuilder();
            IEnumerable<int> matches;
            do
            {
                if (this.state != PortState.Opened)
                    throw new Exceptions.DriverUninitializedException();

                string currentData = this.Receive();
                data.Append(currentData);
                string received = data.ToString();
                // The accumulated text is searched, so an entry split across messages is found. The
                // index is that of the first matching entry in the entries array, not of the
                // earliest position in the text.
                matches = entries.Select((entry, ind) => received.Contains(entry) ? (int?)ind : null).Where(ind => ind.HasValue).Select(ind => ind.Value);
            } while (matches.Count() <= 0);

            index = matches.ElementAt(0);
            return data.ToString();
        }

        /// <summary>
        /// Calling it while already open is not an error; it returns a false result and leaves the
        /// connection as it is.
        /// </summary>
        public DriverOperationResult Init()
        {
            //if opened, no action
            if (this.state == PortState.Opened)
                return new DriverOperationResult(false);

            AutoResetEvent connected = new AutoResetEvent(false);
            bool result = false;
            // The success flag is ignored here; success is checked afterwards through
            // Is_LANConnected.
            MUCCfgMsgHandler.MessageHandler.LANConnectedDelegate wait = (string sServerIP, int iServerPort, bool success) =>
                {
                    connected.Set();
                };
            
            // Subscribing before LAN_Connect means a LANConnected raised during the call still
            // sets the event.
            this.msgHandler.LANConnected += wait;
            this.msgHandler.LAN_Connect(this.serverIP, this.serverPort, this.useSSL);

            Logger.Log.InfoFormat("Timeout: {0}", this.connectionTimeout);
            Logger.Log.InfoFormat("LAN Driver: connecting to {0} ...", this.serverIP);
            result = connected.WaitOne(this.connectionTimeout);

            this.msgHandler.LANConnected -= wait;

            // The exception is thrown on a timeout or a failed connection, and the state stays
            // Closed.
            if (!result || !MUCCfgMsgHandler.MessageHandler.Is_LANConnected())
            {
                Logger.Log.Warn("LAN Driver: Not connected");
                throw new Exception(string.Format("CommunicationUnit cannot connect to LAN server with address {0}", this.serverIP));
            }

            Logger.Log.Info("LAN Driver: Connected");
            this.state = PortState.Opened;
            // Drops anything queued before this connection existed.
            this.receivedMessages.Clear();
            
            // Added only once connected, so ConnectionLost is raised only for a link that was
            // established.
            this.msgHandler.LANDisconnected += OnDisconnected;
            
            return new DriverOperationResult(true);
        }

        public void DeInit()
        {
            //if closed, no action
            if (this.state == PortState.Closed)
                return;

            AutoResetEvent disconnected = new AutoResetEvent(false);
            bool result = false;
            MUCCfgMsgHandler.MessageHandler.LANDisconnectedDelegate wait = (string sServerIP, int iServerPort) =>
            {
                disconnected.Set();
            };

            // OnDisconnected is removed first, so closing on purpose raises no ConnectionLost.
            this.msgHandler.LANDisconnected -= OnDisconnected;
            this.msgHandler.LANDisconnected += wait;
            this.msgHandler.LAN_Disconnect(this.serverIP, this.serverPort);
            
            Logger.Log.InfoFormat("LAN Driver: Closing connection with server on address {0} ...", this.serverIP);
            // Waits receiveTimeout, not connectionTimeout, for the LANDisconnected event.
            result = disconnected.WaitOne(this.receiveTimeout);

            this.msgHandler.LANDisconnected -= wait;

            // Even without confirmation, the driver is closed locally.
            if (!result)
            {
                Logger.Log.Warn("LAN Driver: Unsuccessful");
                this.deInit();
                return;
            }

            Logger.Log.Info("LAN Driver: Disconnected");
            this.deInit();
        }

        /// <summary>
        /// Returns a marker string, not an exception, when closed. It throws TimeoutException when
        /// the queue stays empty for all polls or when the driver closes mid-wait. With
        /// receiveTimeout 120, count is 2 and the wait is at most about 100 ms; below 50, it does
        /// not wait.
        /// </summary>
        public string Receive()
        {
            if (this.state != PortState.Opened)
                return "Driver uninitialized error";

            //wait until some data are received
            bool stillOpened = true;
            Int32 count = this.receiveTimeout / CHECK_ANSWER_TIMEOUT;
            int i = 0;
            for (; this.receivedMessages.Count == 0 && i < count; i++)
            {
                Thread.Sleep(CHECK_ANSWER_TIMEOUT);
                if (this.state != PortState.Opened)
                {
                    stillOpened = false;
                    break;
                }
            }

            if (this.receivedMessages.Count == 0 || !stillOpened)
                throw new TimeoutException();

            //read and return data from received queue 
            lock (this.receivedMessages)
            {
                // deInit may have cleared the queue since the check above; without this, Dequeue
                // on an empty queue would throw InvalidOperationException.
                if (this.state != PortState.Opened)
                    return "Driver uninitialized error";
                
                return this.receivedMessages.Dequeue();
            }
        }

        /// <summary>
        /// Works on a single queued piece only; a longer piece is cut to length and a shorter one
        /// is returned whole.
        /// </summary>
        public string Receive(int length)
        {
            if (this.state != PortState.Opened)
                return "Driver uninitialized error";
            
            //read and return data from received queue 
            string data = this.Receive();
            if (data.Length >= length)
                return data.Substring(0, length);
            
            return data;
        }

        /// <summary>
        /// Opens the connection on demand, so a failed Init surfaces here as its exception;
        /// non-ASCII characters are encoded as '?'.
        /// </summary>
        public void Send(string message)
        {
            if (this.state != PortState.Opened)
                this.Init();
            
            byte[] data = Encoding.ASCII.GetBytes(message);
            this.msgHandler.LANSendData(this.serverIP, data, 0);
        }

        private void OnDisconnected(string sServerIP, int iServerPort)
        {
            Logger.Log.InfoFormat("LAN Driver: Disconnected from server {0}", sServerIP);
            this.deInit();
            if (this.ConnectionLost != null)
                this.ConnectionLost("Disconnected from server");
        }

        private void DataReceived(byte[] buff, int count, string sServerIP, int iServerPort)
        {
            lock (this.receivedMessages)
            {
                // bt % 128 clears the high bit so every byte is in ASCII range, e.g. 193 becomes
                // 65 ('A'); only the first count bytes are decoded.
                string recData = Encoding.ASCII.GetString(buff.Select(bt => (byte)(bt % 128)).ToArray(), 0, count);
                // A message split across callbacks is queued as two pieces, and empty pieces are
                // dropped, e.g. "OK\r\n\r\nERR" queues "OK" and "ERR".
                foreach (string message in recData.Split(new string[] { "\r\n" }, Int32.MaxValue, StringSplitOptions.RemoveEmptyEntries))
                {
                    Logger.Log.InfoFormat("LAN Driver: Received message (part): {0} Length: {1}", message, message.Length);
                    this.receivedMessages.Enqueue(message);
                }
            }
        }

        /// <summary>
        /// Shared by DeInit and OnDisconnected; the handler is unhooked first so no further
        /// ConnectionLost follows.
        /// </summary>
        private void deInit()
        {
            this.msgHandler.LANDisconnected -= OnDisconnected;
            lock (this.receivedMessages)
            {
                this.receivedMessages.Clear();
                this.state = PortState.Closed;
            }
        }

        public bool Connected 
        { 
            get
            {
                return this.state == PortState.Opened;
            }
        }

        public int ReadInterval 
        { 
            get
            {
                throw new NotSupportedException();
            }
            set
            { 
                throw new NotSupportedException(); 
            } 
        }

        public event ConnectionLostHandler ConnectionLost;


        private enum PortState { Opened, Closed }
    }
}
