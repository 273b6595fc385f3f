/*
 * Talks to a LAN server over a TCP Socket owned by the driver. Init connects synchronously,
 * switches the socket timeouts to receiveTimeout and, when pinging was requested, starts a thread
 * that marks the driver Closed and raises ConnectionLost after ten failed pings. Receive keeps
 * reading until the stream goes quiet: the first read waits receiveTimeout, later reads wait
 * refreshInterval, and five timeouts in a row end it. Receive(length) and ReceiveUntilContains
 * repeat Receive under a receiveTimeout deadline that is checked between calls.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommunicationUnit.Exceptions;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;

namespace CommunicationUnit.Drivers
{
    internal class LANDriver2 : IDriver
    {
        private string serverIP;
        private int serverPort;
        private int receiveTimeout;
        private int connectionTimeout;

        private PortState state = PortState.Closed;
        private Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        private int refreshInterval;
        /// <summary>
        /// Created only when usePing is set; Init starts it.
        /// </summary>
        private Thread checkConnectionThread;

        public LANDriver2(string serverIP, int serverPort, bool useSSL, int receiveTimeout, int connectionTimeout, int refreshInterval, bool usePing)
        {
            this.serverIP = serverIP;
            this.serverPort = serverPort;
            this.receiveTimeout = receiveTimeout;
            this.connectionTimeout = connectionTimeout;
            this.refreshInterval = refreshInterval;

            // These values are replaced by receiveTimeout once Init has connected.
            client.ReceiveTimeout = connectionTimeout;
            client.SendTimeout = connectionTimeout;

            if(usePing)
                checkConnectionThread = new Thread(connectionChecker);
        }

        public DriverOperationResult Init()
        {
            Logger.Log.DebugFormat("LAN Driver# IP: {0} Port: {1}", serverIP, serverPort);
            // IPAddress.Parse accepts only a literal address, and its FormatException is thrown
            // before the try, so it is not wrapped.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverIP), serverPort);

            try
            {
                // A failed connect is rethrown with the socket error as inner exception, and the
                // state stays Closed.
                client.Connect(endPoint);
            }
            catch (Exception e)
            {
                Logger.Log.Warn("LAN Driver# Not connected");
                throw new Exception(string.Format("CommunicationUnit cannot connect to LAN server with address {0}", this.serverIP), e);
            }

            Logger.Log.Debug("LAN Driver# Connected");

            client.ReceiveTimeout = receiveTimeout;
            client.SendTimeout = receiveTimeout;
            
            state = PortState.Opened;

            if (checkConnectionThread != null)
                checkConnectionThread.Start();
           
            return new DriverOperationResult(true);
        }

        public void DeInit()
        {
            //if closed, no action
             if (this.state == PortState.Closed)
                return;

             if (this.checkConnectionThread != null)
                this.checkConnectionThread.Abort();
 
             // Shutdown is attempted only while the socket reports a connection; Close is always
             // called.
             if (client.Connected)
                client.Shutdown(SocketShutdown.Both);
             client.Close();
             this.state = PortState.Closed;
        }

        public bool Connected 
        { 
            get 
            {
                return this.state == PortState.Opened;
            }
        }

        /// <summary>
        /// Gathers all chunks until the link is quiet, the peer closes or a socket error occurs,
        /// and returns them joined.
        /// </summary>
        public string Receive()
        {
            if (this.state != PortState.Opened)
                throw new DriverUninitializedException();

            byte[] incomingData = new byte[1024];

            bool firstRead = true;
            StringBuilder sb = new StringBuilder();

            // Five consecutive timeouts after the first data end the read; count is reset by each
            // successful read, so with refreshInterval 100 it returns after about 500 ms of
            // silence.
            int total = 5;
            int count = 0;

            while (count < total)
            {
                try
                {
                    int length = client.Receive(incomingData);
                    // Zero bytes means the peer closed the stream; what was gathered so far is
                    // returned.
                    if (length == 0)
                        break;
                    // Clears the high bit of each byte as LANDriver does, so 193 decodes as 'A'.
                    string recData = Encoding.ASCII.GetString(incomingData.Select(bt => (byte)(bt % 128)).ToArray(), 0, length);

                    sb.Append(recData);
                    Logger.Log.DebugFormat("Lan driver # Received message: {0}", recData);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // Silence before any data is a TimeoutException; after data it only counts
                    // toward the quiet limit.
                    if (firstRead)
                        throw new TimeoutException();

                    count++;
                    continue;
                }
                catch (SocketException)
                {
                    //connection closed
                    break;
                }

                // From the first chunk on, the shorter refreshInterval decides when the stream
                // counts as quiet.
                if (firstRead)
                {
                    firstRead = false;
                    client.ReceiveTimeout = this.refreshInterval;
                    client.SendTimeout = this.refreshInterval;
                }

                count = 0;
            }

            // Restores the normal timeouts so the next first read waits receiveTimeout again.
            client.ReceiveTimeout = receiveTimeout;
            client.SendTimeout = receiveTimeout;
            
            return sb.ToString();
        }
        
        /// <summary>
        /// The deadline is checked only before each Receive, which may itself block, so the total
        /// time can exceed receiveTimeout. If reads yield 6 and then 8 characters for length 10,
        /// the 14 characters are cut to 10 and the last 4 are dropped.
        /// </summary>
        public string Receive(int length)
        {
            if (this.state != PortState.Opened)
                throw new DriverUninitializedException();

            StringBuilder sb = new StringBuilder();
            DateTime start = DateTime.Now;
            while (sb.Length < length)
            {
                 if ((DateTime.Now - start).TotalMilliseconds >= receiveTimeout)
                    throw new TimeoutException();

                sb.Append(Receive());
            }

            return sb.ToString().Substring(0, length);
        }

        /// <summary>
        /// Accumulates text until any entry appears; index is the first matching entry in array
        /// order.
        /// </summary>
        public string ReceiveUntilContains(string[] entries, out int index)
        {
            if (this.state != PortState.Opened)
                throw new DriverUninitializedException();

            StringBuilder sb = new StringBuilder();
            DateTime start = DateTime.Now;

            IEnumerable<int> selection;
            string currentData;
            do
            {
                if ((DateTime.Now - start).TotalMilliseconds >= receiveTimeout)
                    throw new TimeoutException();

                sb.Append(Receive());
                currentData = sb.ToString();
                // Each pass captures its own copy, so the lazy query, run again by Count and
                // ElementAt, sees the text of that pass.
                string snapshot = currentData;
                selection = entries.Select((entry, ind) => snapshot.Contains(entry) ? (int?)ind : null).Where(ind => ind.HasValue).Select(ind => ind.Value);
            } while (selection.Count() <= 0);

            index = selection.ElementAt(0);
            return currentData;
        }

        /// <summary>
        /// A SocketException is not rethrown; it raises ConnectionLost and leaves the state Opened.
        /// </summary>
        public void Send(string message)
        {
            if (this.state != PortState.Opened)
                throw new DriverUninitializedException();
            
            try
            {
                client.Send(Encoding.ASCII.GetBytes(message));
            }
            catch(SocketException)
            {
                //connection closed
                if (this.ConnectionLost != null)
                    this.ConnectionLost("Connection lost");
            }
        }

        /// <summary>
        /// The quiet interval that Receive uses after the first chunk.
        /// </summary>
        public int ReadInterval 
        { 
            get
            {
                return this.refreshInterval;
            }
            set 
            { 
                this.refreshInterval = value;
            } 
        }

        public event ConnectionLostHandler ConnectionLost;

        /// <summary>
        /// Runs every second while Opened and exits once the state is no longer Opened.
        /// </summary>
        private void connectionChecker()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                if (this.state != PortState.Opened)
                    break;

                bool alive = false;
                // Up to ten pings, each with a 1000 ms timeout, 32 zero bytes, TTL 128 and
                // don't-fragment set; the first success ends the round.
                for (int i = 0; i < 10; i++)
                {
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions(128, true);
                    byte[] data = new byte[32];

                    PingReply reply = pingSender.Send(this.serverIP, 1000, data, options);
                    if (reply != null)
                    {
                        if (reply.Status == IPStatus.Success)
                        {
                            alive = true;
                            break;
                        }
                    }
                    Logger.Log.Debug("Lan driver # Ping was unsuccessful");
                }

                if(!alive)
                {
                    // Marks the driver closed without closing the socket, which also stops this
                    // loop on its next pass.
                    this.state = PortState.Closed;
                    Logger.Log.Debug("Lan driver # Checking connection... Disconnected");
                    if (this.ConnectionLost != null)
                        this.ConnectionLost("Connection lost");
                }
                
            }
        }

        private enum PortState { Opened, Closed }
    }
}
