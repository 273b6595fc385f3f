/*
 * Drives a link to a remote terminal through a MessageHandler. Init logs in to the master server
 * and blocks until the terminal is dialled and answers. The login callback does the dialling, and
 * the open response moves the driver to Connected. Terminal data arrives in a callback, is cut to
 * 7-bit ASCII, split into CRLF lines and queued; Receive takes lines from that queue or waits for
 * the next one. Every blocking method hooks one-shot handlers onto the private Initial and
 * Connected events and waits on an AutoResetEvent with a timeout. Close callbacks raise
 * ConnectionLost and log out. Send and Receive need a prior successful Init.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using MUCCfgMsgHandler;

#endregion

namespace CommunicationUnit.Drivers
{
    internal class IPTelemetryDriver2: IDriver
    {
        #region States related stuff

        /// <summary>
        /// The argument is the state being left. None of the handlers shown here look at it.
        /// </summary>
        private delegate void StateChangedHandler(State oldState);
        /// <summary>
        /// Raised only by changeState, and only for Initial and Connected; moves into the other
        /// states notify nobody.
        /// </summary>
        private event StateChangedHandler State2Initial;
        private event StateChangedHandler State2Connected;

        /// <summary>
        /// Normal path: Initial, then Connecting (Init), then Calling (login accepted), then
        /// Connected (open response). Tear-down goes from any active state through HangingDown
        /// (DeInit) or Disconnecting (Logout) and back to Initial, reached through IPTClosed or a
        /// timeout.
        /// </summary>
        private enum State
        {
            Initial = 0,
            Connecting = 1,
            Calling = 2,
            Connected = 3,
            HangingDown = 4,
            Disconnecting = 5
        }

        #endregion

        #region Messages related stuff

        private delegate void MessagesChangedHandler(string newMessage);
        /// <summary>
        /// Raised once per queued line, after the line is enqueued, while the messageQueue lock is
        /// held.
        /// </summary>
        private event MessagesChangedHandler MessagesChanged;

        #endregion

        #region Field delarations

        // Сообщение о статусе подключения к серверу
        private readonly MessageHandler msgHandler = new MessageHandler();

        // Очередь сообщение с IP-Терминала
        private readonly Queue<string> messageQueue = new Queue<string>();
        
        // Адрес ведущей системы САИТ-УСДК
        private readonly string iptMasterIP;

        // Порт ведущей системы САИТ-УСДК
        private readonly int iptMasterPort;

        // Имя IP-Терминала
        private readonly string iptGateName;

        // Пароль IP-Терминала
        private readonly string iptGatePassword;

        //Телефонный номер терминала
        private readonly string numberToCall;

        //Таймаут приема сообщения
        private readonly int receiveTimeout;

        //Таймаут подключения
        private readonly int connectionTimeout;

        //Интервал чтения
        private int readInterval;

        //Текущее состояние
        private State state = State.Initial;

        #endregion

        #region Constructor

        /// <summary>
        /// Timeouts are milliseconds, as passed to WaitOne. connectionTimeout bounds the login,
        /// dialling and disconnect waits; receiveTimeout bounds Receive and the failure wait in
        /// Send.
        /// </summary>
        public IPTelemetryDriver2(string ip, int port, 
            string userName, string password, 
            string dialNumber, 
            int receiveTimeout, 
            int connectionTimeout, 
            int readInterval)
        {
            iptMasterIP = ip;
            iptMasterPort = port;
            iptGateName = userName;
            iptGatePassword = password;
            numberToCall = dialNumber;
            this.receiveTimeout = receiveTimeout;
            this.connectionTimeout = connectionTimeout;
            this.readInterval = readInterval;

            // These callbacks are the only way server events reach the driver; they run on
            // whatever thread MessageHandler uses.
            msgHandler.IPTLogedIn += msgHandler_IPTLogedIn;
            msgHandler.IPTClientOpenResponse += msgHandler_IPTClientOpenResponse;
            msgHandler.IPTClosed += msgHandler_IPTClosed;
            msgHandler.IPTClientCloseResponse += msgHandler_IPTClientCloseResponse;
            msgHandler.IPTClientCloseRequest += msgHandler_IPTClientCloseRequest;
            msgHandler.IPTDevReceiveDataWrite += msgHandler_IPTDevReceiveDataWrite;
        }

        #endregion
        
        #region Handlers

        private void msgHandler_IPTDevReceiveDataWrite(byte[] buff, int count, string clientName, string sNumberToCall)
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTDevReceiveDataWrite");

            
            // Receive checks the queue and subscribes under this same lock, so a line cannot slip
            // in between its empty check and its subscription.
            lock (messageQueue)
            {
                // Clears the high bit of each byte, so 0xC1 (193) becomes 65, 'A'. The whole
                // buffer is mapped, but only the first count bytes are decoded.
                var buff7b = buff.Select(bt => (byte)(bt % 128)).ToArray();
                var message = Encoding.ASCII.GetString(buff7b, 0, count);
                // Splitting with RemoveEmptyEntries turns "OK\r\n\r\nERR" into "OK" and "ERR". A
                // line spread over two callbacks ends up as two separate queue entries.
                foreach (var line in message.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries))
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler_IPTDevReceiveDataWrite # Received message : {0} Length: {1}", AnswerFormats.FormatAnswerString(line), line.Length);
                    messageQueue.Enqueue(line);
                    // Subscribers run on this thread with the queue lock held.
                    if (MessagesChanged != null)
                    {
                        MessagesChanged(line);
                    }
                }
            }
        }

        /// <summary>
        /// The server asked to close. Listeners hear about it first, and then Logout moves the
        /// driver to Disconnecting, unless it is already Initial or Disconnecting.
        /// </summary>
        private void msgHandler_IPTClientCloseRequest(string clientName, string sNumberToCall)
        {

            if (ConnectionLost != null)
            {
                ConnectionLost("Connection with a server was lost");
            }

            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTClientCloseRequest");
            Logout();
        }

        /// <summary>
        /// closeState is not examined; any close response is treated as a lost link.
        /// </summary>
        private void msgHandler_IPTClientCloseResponse(string clientName, string sNumberToCall, int closeState)
        {
            if (ConnectionLost != null)
            {
                ConnectionLost("Connection with a client was lost");
            }

            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTClientCloseResponse");
            Logout();
        }

        /// <summary>
        /// This is the server-side route back to Initial; raising State2Initial releases any waiter
        /// in Init, login, Logout, DeInit, Receive or Send.
        /// </summary>
        private void msgHandler_IPTClosed(string clientName)
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTClosed");

            if (ConnectionLost != null)
            {
                ConnectionLost("Connection with a server was lost");
            }

            lock (this)
            {
                changeState(State.Initial);
            }
        }

        #endregion
        
        #region State related methods

        /// <summary>
        /// Every caller holds lock(this). The events are invoked synchronously inside that lock.
        /// Handlers that remove themselves during the call do not disturb it, because the delegate
        /// being invoked is already fixed. Moving Initial to Initial still raises State2Initial.
        /// </summary>
        private void changeState(State newState)
        {
            var oldState = state;
            state = newState;

            Logger.Log.DebugFormat("IP-TelemetryDriver2 # State # {0} -> {1}", oldState, state);

            if (state == State.Initial && State2Initial != null)
            {
                State2Initial(oldState);
            }
            else if (state == State.Connected && State2Connected != null)
            {
                State2Connected(oldState);
            }
        }

        #endregion
        
        #region Connection related method

        /// <summary>
        /// openState is not examined; any open response that arrives while Calling counts as a
        /// successful connection.
        /// </summary>
        private void msgHandler_IPTClientOpenResponse(string clientName, string sNumberToCall, int openState)
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTClientOpenResponse");

            lock (this)
            {
                // Responses that come in any other state, such as after a timeout or a close, are
                // logged and ignored.
                if (state != State.Calling)
                {
                    Logger.Log.WarnFormat("IP-TelemetryDriver2 # msgHandler_IPTClientOpenResponse # State is not 'Calling'. Current state is {0}", state);
                    return;
                }

                changeState(State.Connected);
            }
        }

        /// <summary>
        /// A failed login goes to Initial, which wakes Init with isSuccessful still false, so Init
        /// returns false.
        /// </summary>
        private void msgHandler_IPTLogedIn(bool success, string clientName)
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTLogedIn");

            if (! success)
            {
                Logger.Log.Warn("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Connection failed");

                lock (this)
                {
                    changeState(State.Initial);
                }

                return;
            }

            // On success this callback dials the terminal and sets up its own wait, in parallel
            // with the wait in Init, for Connected or Initial.
            var waiter = new AutoResetEvent(false);
            StateChangedHandler initialStateHandler = null;
            StateChangedHandler connectedStateHandler = null;
            var isSuccessful = false;

            lock (this)
            {
                Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler ! IPTLogedIn", state);

                // A late login result, for example after Init gave up or DeInit ran, is dropped
                // here.
                if (state != State.Connecting)
                {
                    Logger.Log.WarnFormat("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # State is not 'Connecting'. Current state is {0}", state);
                    return;
                }

                changeState(State.Calling);

                initialStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # State ! Initial");

                    Logger.Log.Warn("IP-TelemetryDriver2 # Connection failed");

                    State2Connected -= connectedStateHandler;
                    State2Initial -= initialStateHandler;

                    waiter.Set();
                };

                connectedStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # State ! Connected");

                    isSuccessful = true;

                    State2Connected -= connectedStateHandler;
                    State2Initial -= initialStateHandler;

                    waiter.Set();
                };

                State2Connected += connectedStateHandler;
                State2Initial += initialStateHandler;

                // If the client link is already up, nothing is dialled and the state stays Calling
                // until an open response arrives or the wait below times out.
                if (MessageHandler.Is_IPTClientConnected())
                {
                    Logger.Log.Warn("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Already connected");
                }
                else
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Connecting to a client ...");

                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Gate : {0}", iptGateName);
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Number : {0}", numberToCall);
                    msgHandler.IPTConnectToClient(iptGateName, "", numberToCall);
                }
            }

            // The wait runs on its own thread, so the callback returns to MessageHandler at once.
            // A timeout, or reaching Initial first, ends in Logout; in the Initial case Logout
            // returns at once.
            new Thread(() =>
            {
                var result = waiter.WaitOne(connectionTimeout);

                if (! result)
                {
                    Logger.Log.Warn("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Connection failed. Timeout.");
                }

                if (result && isSuccessful)
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Connection to a client successed");
                }
                else
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # msgHandler_IPTLogedIn # Connection to a client failed");

                    Logout();
                }
            }).Start();
        }

        /// <summary>
        /// Asks the server to log out and returns without waiting. A background thread waits up to
        /// connectionTimeout for Initial and forces Initial if none arrives.
        /// </summary>
        private void Logout()
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # Logout");

            var waiter = new AutoResetEvent(false);
            StateChangedHandler initialStateHandler = null;

            lock (this)
            {
                // This guard makes repeated close callbacks harmless. HangingDown is not excluded,
                // so a Logout during DeInit switches to Disconnecting while DeInit keeps waiting
                // for Initial.
                if (state == State.Disconnecting || state == State.Initial)
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Logout # State is already initial or a disconnect state # State : {0}.", state);
                    return;
                }

                changeState(State.Disconnecting);

                initialStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Logout # State ! Initial");

                     State2Initial -= initialStateHandler;

                     waiter.Set();
                };

                State2Initial += initialStateHandler;

                Logger.Log.Debug("IP-TelemetryDriver2 # Logout # Disconnecting from a server...");
                msgHandler.IPT_Logout(iptGateName);
                Logger.Log.Debug("IP-TelemetryDriver2 # Logout # Disconnecting from a server. Endpoint");
            }

            new Thread(() =>
            {
                var result = waiter.WaitOne(connectionTimeout);

                if (! result)
                {
                    Logger.Log.Warn("IP-TelemetryDriver2 # Logout # Disconnection failed. Timeout.");

                    lock (this)
                    {
                        changeState(State.Initial);
                    }
                }
                else
                {
                     Logger.Log.Warn("IP-TelemetryDriver2 # Logout # Disconnection successed.");
                }
            }).Start();

            Logger.Log.Debug("IP-TelemetryDriver2 # Logout # EndPoint");
        }

        #endregion

        #region Implementation of IDriver

        /// <summary>
        /// Blocks the caller until Connected, Initial or connectionTimeout. One timeout covers both
        /// the server login and the dialling of the terminal, because only the Connected state
        /// counts as success here.
        /// </summary>
        public DriverOperationResult Init()
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # Init");

            var waiter = new AutoResetEvent(false);
            StateChangedHandler initialStateHandler = null;
            StateChangedHandler connectedStateHandler = null;
            var isSuccessful = false;

            lock (this)
            {
                if (state != State.Initial)
                {
                    Logger.Log.WarnFormat("IP-TelemetryDriver2 # Init # State is not initial. Current state is {0}", state);

                    return new DriverOperationResult(false)
                    {
                        Message = "State is not initial"
                    };

                }

                // Moving out of Initial before logging in makes a concurrent second Init fail with
                // "State is not initial".
                changeState(State.Connecting);

                initialStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Init # State ! Initial");

                    Logger.Log.Warn("IP-TelemetryDriver2 # Connection failed");

                    State2Connected -= connectedStateHandler;
                    State2Initial -= initialStateHandler;

                     waiter.Set();
                };

                connectedStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Init # State ! Connected");

                    isSuccessful = true;

                    State2Connected -= connectedStateHandler;
                    State2Initial -= initialStateHandler;

                    waiter.Set();
                };

                State2Connected += connectedStateHandler;
                State2Initial += initialStateHandler;

                Logger.Log.Debug("IP-TelemetryDriver2 # Init # Connecting to a server...");

                Logger.Log.DebugFormat("IP-TelemetryDriver2 # Init # Gate : {0}", iptGateName);
                Logger.Log.DebugFormat("IP-TelemetryDriver2 # Init # IP : {0}", iptMasterIP);
                Logger.Log.DebugFormat("IP-TelemetryDriver2 # Init # Port : {0}", iptMasterPort);

                // Init connection to the server
                msgHandler.IPT_LogIn(iptGateName, iptGatePassword, iptMasterIP, iptMasterPort, 
                    CommonData.iProtocolUsage.Tcp,
                    CommonData.iProtocolUsage.WithoutProtocol);
            }

            // The wait happens outside lock(this) so the callbacks, which take that lock to change
            // state, can run.
            var result = waiter.WaitOne(connectionTimeout);

            // On timeout the state stays Connecting or Calling, so further Init calls fail until
            // something returns the driver to Initial.
            if (!result)
            {
                Logger.Log.Warn("IP-TelemetryDriver2 # Connection failed. Timeout.");

                return new DriverOperationResult(false)
                {
                    Message = "IP-TelemetryDriver2. Connection failed. Timeout."
                };
            }

            // isSuccessful is false when Initial came first, through a refused login or a closed
            // connection.
            if (! isSuccessful)
            {
                Logger.Log.Debug("IP-TelemetryDriver2 # Init # Connection to a server failed.");
            }
            else
            {
                Logger.Log.Debug("IP-TelemetryDriver2 # Init # Connection to a server successed.");
            }

            return new DriverOperationResult(isSuccessful);
        }

        /// <summary>
        /// Hangs up the terminal and blocks up to connectionTimeout for Initial, forcing Initial on
        /// timeout. It acts from Connecting, Calling or Connected.
        /// </summary>
        public void DeInit()
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # DeInit");

            var waiter = new AutoResetEvent(false);
            StateChangedHandler initialStateHandler = null;

            lock (this)
            {
                // Including HangingDown makes a second concurrent DeInit return at once.
                if (state == State.Initial || state == State.Disconnecting || state == State.HangingDown)
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # DeInit # State is already initial or a disconnect state # State : {0}.", state);
                    return;
                }

                changeState(State.HangingDown);

                initialStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # DeInit # State ! Initial");

                    State2Initial -= initialStateHandler;
                    
                    waiter.Set();
                };

                State2Initial += initialStateHandler;

                msgHandler.IPTDisconnectFromClient(iptGateName);
            }

            // The wait happens outside the lock so IPTClosed can take it and reach Initial.
            var result = waiter.WaitOne(connectionTimeout);

            if (! result)
            {
                Logger.Log.Warn("IP-TelemetryDriver2 # DeInit # Disconnection failed. Timeout.");

                lock (this)
                {
                    changeState(State.Initial);
                }
            }
            else
            {
                Logger.Log.DebugFormat("IP-TelemetryDriver2 # DeInit # Disconnection from a client successed");
            }
        }

        public bool Connected
        {
            // Read without the lock, so the value is a snapshot that may already be stale.
            get { return (state == State.Connected); }
        }

        public int ReadInterval
        {
            get { return readInterval; }
            set { readInterval = value; }
        }

        /// <summary>
        /// Returns one CRLF-delimited line, without its line break. When not Connected, it waits up
        /// to receiveTimeout for Initial and then throws either way; the wait result is only
        /// logged.
        /// </summary>
        public string Receive()
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # Receive");

            if (state != State.Connected)
            {
                Logger.Log.WarnFormat("IP-TelemetryDriver2 # Receive # State is not 'Connected'. Current state is {0}", state);

                Logger.Log.Debug("IP-TelemetryDriver2 # Send # Waiting inital state");
                var swaiter = new AutoResetEvent(false);
                StateChangedHandler initialHandler = null;
                initialHandler = oldState =>
                {
                    State2Initial -= initialHandler;
                    swaiter.Set();
                };

                State2Initial += initialHandler;

                if (swaiter.WaitOne(receiveTimeout))
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # Send # State = Initial");
                }
                else
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # Send # State != Initial");
                }

                throw new DriverUninitializedException();
            }

            var waiter = new AutoResetEvent(false);
            MessagesChangedHandler messageReceived = null;
            StateChangedHandler initialStateHandler = null;
            var isSuccessful = false;

            var message = String.Empty;
            // A line that is already queued is returned at once, without waiting.
            lock (messageQueue)
            {
                if (messageQueue.Count > 0)
                {
                    message = messageQueue.Dequeue();
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Receive # Message: {0}", message);
                    return message;
                }

                // The line that fires this handler has already been enqueued, so the Dequeue after
                // the wait removes it. Example: the queue is empty and "OK" arrives; it is
                // enqueued, this handler captures "OK", and Receive dequeues it and returns "OK".
                messageReceived = newMessage =>
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # Receive # Message queue changed");

                    isSuccessful = true;

                    if (String.IsNullOrEmpty(message))
                    {
                        message = newMessage;
                    }
                    
                    MessagesChanged -= messageReceived;
                    State2Initial -= initialStateHandler;

                    waiter.Set();
                };

                // Dropping to Initial while waiting ends the wait with isSuccessful still false.
                initialStateHandler = oldState =>
                {
                    Logger.Log.DebugFormat("IP-TelemetryDriver2 # Receive # State ! Initial");
                    Logger.Log.Warn("IP-TelemetryDriver2 # Receive # Receiving failed");

                    MessagesChanged -= messageReceived;
                    State2Initial -= initialStateHandler;

                    waiter.Set();
                };

                MessagesChanged += messageReceived;

                State2Initial += initialStateHandler;
            }
            // The wait happens outside the queue lock so the data callback can enqueue and raise
            // MessagesChanged.
            var result = waiter.WaitOne(receiveTimeout);

            lock (messageQueue)
            {
                // Neither handler fired, so both are still subscribed and are removed here.
                if (!result)
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # Receive # Message is not received. Timeout");

                    MessagesChanged -= messageReceived;
                    State2Initial -= initialStateHandler;
                    throw new TimeoutException();
                }

                // A drop to Initial is reported with the same TimeoutException as a real timeout.
                if (! isSuccessful)
                {
                    Logger.Log.Debug("IP-TelemetryDriver2 # Receive # Message is not received. Connection was lost");

                    throw new TimeoutException();
                }

                messageQueue.Dequeue();

                Logger.Log.DebugFormat("IP-TelemetryDriver2 # Receive # Message: {0}", message);

                return message;
            }
        }

        /// <summary>
        /// Joins whole lines until at least length characters are gathered, then cuts the result.
        /// Example: length 5 with lines "ABC" and "DEFG" gives "ABCDEFG" and returns "ABCDE"; the
        /// "FG" is dropped. If any Receive throws, the text gathered so far is lost.
        /// </summary>
        public string Receive(int length)
        {
            if (state != State.Connected)
            {
                Logger.Log.WarnFormat("IP-TelemetryDriver2 # ReceiveWL # State is not initial. Current state is {0}", state);

                throw new DriverUninitializedException();
            }
           
            var result = new StringBuilder();
           
            var currentData = Receive();
            result.Append(currentData);
           
            while (result.ToString().Length < length)
            {
               result.Append(Receive());
            }
           
            return result.ToString().Substring(0, length);
        }

        /// <summary>
        /// Appends every line to the result, but tests only the newest line against entries. index
        /// is the position in entries of the first match. Example: entries {"OK","ERROR"} and lines
        /// "AT" then "ERROR" return "ATERROR" with index 1.
        /// </summary>
        public string ReceiveUntilContains(string[] entries, out int index)
        {
            var result = new StringBuilder();

            IEnumerable<int> indexes;

            do
            {
                var currentData = Receive();
                result.Append(currentData);

                // The query is lazy and captures this pass's currentData; Count and ElementAt each
                // evaluate it against the last line read.
                indexes = entries.Select((entry, ind) =>
                {
                    if (!currentData.Contains(entry))
                    {
                        return null;
                    }

                    return (int?) ind;
                })
                .Where(ind => ind.HasValue)
                .Select(ind => ind.Value);
            } while (indexes.Count() <= 0);

            index = indexes.ElementAt(0);

            return result.ToString();
        }

        /// <summary>
        /// Sends while holding lock(this). When not Connected, it waits up to receiveTimeout for
        /// Initial and then throws DriverUninitializedException regardless of how the wait ended.
        /// </summary>
        public void Send(string message)
        {
            Logger.Log.Debug("IP-TelemetryDriver2 # Send");

            lock (this)
            {
                if (state != State.Connected)
                {
                    Logger.Log.WarnFormat("IP-TelemetryDriver2 # Send # State is not 'Connected'. Current state is {0}", state);

                    Logger.Log.Debug("IP-TelemetryDriver2 # Send # Waiting inital state");
                    var waiter = new AutoResetEvent(false);
                    StateChangedHandler initialHandler = null;
                    initialHandler = oldState =>
                    {
                        State2Initial -= initialHandler;
                        waiter.Set();
                    };

                    State2Initial += initialHandler;

                    if (waiter.WaitOne(receiveTimeout))
                    {
                        Logger.Log.Debug("IP-TelemetryDriver2 # Send # State = Initial");
                    }
                    else
                    {
                        Logger.Log.Debug("IP-TelemetryDriver2 # Send # State != Initial");
                    }
                    throw new DriverUninitializedException();
                }

                // Encoding.ASCII turns each character outside ASCII into '?'. No line ending is
                // added here.
                var data = Encoding.ASCII.GetBytes(message);
                msgHandler.IPTSendData(iptGateName, data, 0);
            }
        }
        /// <summary>
        /// Raised by the three close callbacks before any state change, on the callback thread.
        /// </summary>
        public event ConnectionLostHandler ConnectionLost;
        #endregion
    }
}
