/*
 * Drives a serial port as a stream of messages. A background listener thread reads bytes one at a
 * time, splits them into messages by silence, and queues them; callers take messages with Receive
 * and its variants and write with Send. Init opens the port and starts a fresh listener. DeInit
 * closes the port, raises ConnectionLost and stops the listener; the Receive and Send methods
 * throw DriverUninitializedException outside that window. The queue is shared by the listener and
 * callers under a lock on the instance, and the MessageReceived event wakes a Receive call that
 * found the queue empty.
 */
using System;
using System.Text;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;

namespace CommunicationUnit.Drivers
{
    /// <summary>
    /// Works over one SerialPort created in the constructor; the same port object is opened and
    /// closed again on each Init and DeInit cycle.
    /// </summary>
    internal class SerialDriver2 : IDriver
    {
        /// <summary>
        /// Gets the whole text of one message as the listener built it.
        /// </summary>
        public delegate void MessageReceivedHandler(string message);

        /// <summary>
        /// Time in milliseconds. It is the port's read timeout while waiting for a message's first
        /// byte, and also how long Receive waits for a message.
        /// </summary>
        int readTimeout;
        /// <summary>
        /// Gap in milliseconds used as the port's read timeout once a message has started; five
        /// such timeouts in a row end the message.
        /// </summary>
        int refreshInterval;

        /// <summary>
        /// The thread made in the constructor is never started; it only gives the first Init an
        /// IsAlive value of false.
        /// </summary>
        Thread listenThread;
        SerialPort port;

        /// <summary>
        /// Backing field of MessageReceived, changed only through the compare-exchange loops so
        /// that handlers added or removed from several threads at once are not lost.
        /// </summary>
        private MessageReceivedHandler _messageReceived;

        public event MessageReceivedHandler MessageReceived
        {
            // Lock-free add: combine with a snapshot and publish only if the field still holds
            // that snapshot; otherwise retry with the value another thread wrote.
            add
            {
                MessageReceivedHandler oldHandler;
                MessageReceivedHandler currentHandler = _messageReceived;
                do
                {
                    oldHandler = currentHandler;
                    MessageReceivedHandler newHandler = (MessageReceivedHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _messageReceived, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }

            // Same compare-exchange retry as add, using Delegate.Remove; removing a handler that
            // was never added leaves the list unchanged.
            remove
            {
                MessageReceivedHandler oldHandler;
                MessageReceivedHandler currentHandler = _messageReceived;
                do
                {
                    oldHandler = currentHandler;
                    MessageReceivedHandler newHandler = (MessageReceivedHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _messageReceived, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        /// <summary>
        /// Opened only between a successful Init and DeInit; the listener loop and every Receive
        /// and Send call check it.
        /// </summary>
        enum PortState
        {
            Opened,
            Closed
        }

        PortState state = PortState.Closed;

        /// <summary>
        /// Completed messages in arrival order; the listener enqueues and Receive dequeues, both
        /// under a lock on this instance.
        /// </summary>
        Queue<string> messageQueue = new Queue<string>();

        public SerialDriver2(string portName, int baudRate, int readTimeout, int refreshInterval, string parity)
        {
            // The parity text must name a Parity member such as None or Even, matched
            // case-sensitively; otherwise Enum.Parse throws ArgumentException.
            Parity parityValue = (Parity)Enum.Parse(typeof(Parity), parity);

            port = new SerialPort(portName);
            port.BaudRate = baudRate;
            // Starts with the long timeout because the listener first waits for the start of a
            // message.
            port.ReadTimeout = readTimeout;
            port.ReadBufferSize = 1024;
            port.WriteBufferSize = 512;
            port.StopBits = StopBits.One;
            port.Parity = parityValue;
            port.RtsEnable = true;
            port.DtrEnable = true;
            port.Handshake = Handshake.None;
            this.readTimeout = readTimeout;
            this.refreshInterval = refreshInterval;
            listenThread = new Thread(listener);

            Logger.Log.Info("SerialDriver # Created");
            Logger.Log.InfoFormat("SerialDriver # BaudRate {0}", baudRate);
            Logger.Log.InfoFormat("SerialDriver # ReadTimeout {0}", readTimeout);
            Logger.Log.InfoFormat("SerialDriver # Parity {0}", parityValue);
            Logger.Log.InfoFormat("SerialDriver # ReadTimeout {0}", readTimeout);
            Logger.Log.InfoFormat("SerialDriver # RefreshInterval {0}", refreshInterval);
        }

        /// <summary>
        /// Runs on listenThread. While setFirstTimeout is true it waits for a first byte using
        /// readTimeout, and those timeouts are not counted. After the first byte it reads using
        /// refreshInterval and counts timeouts in a row. Each completed message is enqueued before
        /// MessageReceived is raised. Example: with refreshInterval 20, a message ends after five
        /// 20 ms timeouts with no byte.
        /// </summary>
        void listener()
        {
            bool setFirstTimeout = true;
            // Number of timeouts in a row that close the current message.
            int tryNum = 5;
            int currentTry = 0;

            StringBuilder incomeBuffer = new StringBuilder();

            // Ends once DeInit sets the state to Closed.
            while (state == PortState.Opened)
            {
                if (currentTry < tryNum)
                {
                    // Logs retries only inside a message, not while idle waiting for a first byte.
                    if (!setFirstTimeout && currentTry != 0)
                    {
                        Logger.Log.DebugFormat("Serial driver # Try {0}", currentTry);
                    }

                    try
                    {
                        // Keeps the low seven bits, so the ASCII decoding always gives one
                        // character in its range.
                        string newChar = Encoding.ASCII.GetString(new byte[] { (byte)(port.ReadByte() % 128) });
                        incomeBuffer.Append(newChar);
                    }
                    catch (TimeoutException)
                    {
                        // Idle timeouts before the first byte do not count toward ending a
                        // message.
                        if (!setFirstTimeout)
                        {
                            currentTry++;
                        }

                        continue;
                    }
                    catch (System.IO.IOException)
                    {
                        Logger.Log.WarnFormat("Serial driver # IOException # TryNum {0}", currentTry);

                        // An IO error ends the current message early: whatever is buffered is
                        // delivered as it is, and the reader goes back to waiting for a first
                        // byte.
                        currentTry = 0;

                        string messageIOException = incomeBuffer.ToString();
                        if (!string.IsNullOrEmpty(messageIOException))
                        {
                            Logger.Log.DebugFormat("Serial driver # Message # {0}", AnswerFormats.FormatAnswerString(messageIOException));

                            lock (this)
                            {
                                messageQueue.Enqueue(messageIOException);
                            }

                            // Subscribers are raised after the enqueue, so a woken Receive can
                            // find the message in the queue. The field is read once, as Receive
                            // may remove its handler meanwhile.
                            MessageReceivedHandler messageReceived = _messageReceived;
                            if (messageReceived != null)
                            {
                                messageReceived(messageIOException);
                            }
                        }

                        incomeBuffer.Clear();
                        setFirstTimeout = true;
                        port.ReadTimeout = readTimeout;

                        continue;
                    }

                    // The first byte of a message switches to the short timeout so that silence
                    // between bytes can be measured.
                    if (setFirstTimeout)
                    {
                        setFirstTimeout = false;
                        port.ReadTimeout = refreshInterval;

                        Logger.Log.DebugFormat("Serial driver # Reading started");
                    }

                    // Any byte received restarts the count, so only timeouts in a row end a
                    // message.
                    currentTry = 0;
                }
                else
                {
                    // Five timeouts in a row mean the buffer holds a complete message.
                    currentTry = 0;

                    string message = incomeBuffer.ToString();
                    if (!string.IsNullOrEmpty(message))
                    {
                        Logger.Log.DebugFormat("Serial driver # Message # {0}", AnswerFormats.FormatAnswerString(message));

                        lock (this)
                        {
                            messageQueue.Enqueue(message);
                        }

                        MessageReceivedHandler messageReceived = _messageReceived;
                        if (messageReceived != null)
                        {
                            messageReceived(message);
                        }
                    }

                    incomeBuffer.Clear();
                    setFirstTimeout = true;
                    // Back to the long timeout for the next message's first byte; a value set
                    // through ReadTimeout takes effect here.
                    port.ReadTimeout = readTimeout;
                }
            }
        }

        #region IDriver Members

        /// <summary>
        /// Returns a failed result with the message "Already connected" instead of throwing when
        /// the port is already open. An exception from port.Open propagates and leaves the state
        /// Closed, because the state is set only after Open succeeds.
        /// </summary>
        public DriverOperationResult Init()
        {
            if (state == PortState.Closed)
            {
                // The listener of an earlier session may still be closing the port in DeInit.
                if (listenThread.IsAlive)
                    listenThread.Join();

                // Drops messages left over from an earlier session before any new data arrives.
                messageQueue.Clear();

                port.Open();
                // Set before Start; otherwise the new listener would see Closed and exit at once.
                state = PortState.Opened;
                // A thread runs only once, so each Init starts a new listener.
                listenThread = new Thread(listener);
                listenThread.Start();

                Logger.Log.DebugFormat("SerialDriver # Initialized");

                return new DriverOperationResult(true);
            }
            else
            {
                DriverOperationResult result = new DriverOperationResult(false);
                result.Message = "Already connected";
                return result;
            }
        }

        /// <summary>
        /// Does nothing unless the port is Opened, so calling it again raises ConnectionLost only
        /// once per session.
        /// </summary>
        public void DeInit()
        {
            Logger.Log.DebugFormat("SerialDriver # DeInit # State: {0}", state);

            if (state == PortState.Opened)
            {
                // Closed first, so the listener loop stops and Receive and Send refuse new calls.
                state = PortState.Closed;

                port.Close();
                messageQueue.Clear();

                Logger.Log.Debug("SerialDriver # Unnitialized");

                if (_connectionLost != null)
                {
                    // Raised on each DeInit of an open port, including one the caller asked for,
                    // always with the text "Connection lost".
                    _connectionLost("Connection lost");
                }

                listenThread.Abort();
            }
        }

        /// <summary>
        /// True only between Init and DeInit.
        /// </summary>
        public bool Connected
        {
            get
            {
                return (state == PortState.Opened);
            }
        }

        public int ReadTimeout
        {
            get
            {
                return readTimeout;
            }
            // Updates both the field read by Receive and the listener and the port's current
            // timeout.
            set
            {
                this.readTimeout = value;
                port.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Receive full string array with all incoming data
        /// </summary>
        /// <returns>Received data</returns>
        /// <exception cref="TimeoutException">Timeout</exception>
        /// <exception cref="DriverUninitializedException">SerialPort hasn't inited</exception>
        public string Receive()
        {
            if (state != PortState.Opened)
            {
                Logger.Log.WarnFormat("SerialDriver # ReceiveWL # State is not initial. Current state is {0}", state);
                throw new DriverUninitializedException();
            }

            Logger.Log.Debug("SerialDriver # Receive");

            String result;
            AutoResetEvent waiter;
            MessageReceivedHandler handler;

            // The empty check and the subscription share the lock with the listener's enqueue. A
            // message queued after the check therefore still finds the handler subscribed, and no
            // wake-up is lost.
            lock (this)
            {
                // Fast path: a message already in the queue is returned without waiting.
                if (messageQueue.Count > 0)
                {
                    result = messageQueue.Dequeue();
                    Logger.Log.DebugFormat("Serial driver # Receive # Message # {0}", AnswerFormats.FormatAnswerString(result));
                    return result;
                }

                waiter = new AutoResetEvent(false);
                // The handler only signals; the message itself is taken from the queue below.
                handler = (str) => { waiter.Set(); };

                MessageReceived += handler;
            }

            // Waits at most readTimeout milliseconds for the next completed message.
            bool isSignaled = waiter.WaitOne(readTimeout);
            // Unsubscribed before the result is checked, in both the signaled case and the
            // timed-out case.
            MessageReceived -= handler;

            if (!isSignaled)
            {
                Logger.Log.WarnFormat("Serial driver # Receive # Error. Timeout");
                throw new TimeoutException();
            }

            lock (this)
            {
                // Another caller may have taken the message first; that case is also reported as a
                // TimeoutException.
                if (messageQueue.Count > 0)
                {
                    result = messageQueue.Dequeue();
                    Logger.Log.DebugFormat("Serial driver # Receive # {0}", AnswerFormats.FormatAnswerString(result));
                    return result;
                }
                else
                {
                    Logger.Log.WarnFormat("Serial driver # Receive # Error. Timeout");
                    Logger.Log.DebugFormat("Serial driver # Receive # Maybe, message has been already received.");
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// Joins whole messages until there are at least length characters, then returns the first
        /// length of them; the rest of the last message is dropped. Example: length 10 with
        /// messages "abcdef" then "ghijkl" returns "abcdefghij" and drops "kl". Any inner Receive
        /// may throw TimeoutException, and what was gathered so far is lost.
        /// </summary>
        public string Receive(int length)
        {
            if (state != PortState.Opened)
            {
                Logger.Log.WarnFormat("SerialDriver # ReceiveWL # State is not initial. Current state is {0}", state);
                throw new DriverUninitializedException();
            }

            StringBuilder stringBuilder = new StringBuilder();

            // At least one message is read, even when length is 0.
            string data = Receive();
            stringBuilder.Append(data);
            while (stringBuilder.ToString().Length < length)
            {
                stringBuilder.Append(Receive());
            }

            return stringBuilder.ToString().Substring(0, length);
        }

        /// <summary>
        /// Reads messages until one contains any entry, then returns all text read so far. Each
        /// entry is tested only against the newest message, so an entry split across two messages
        /// is not found. index is the position in entries of the first entry that matches: entries
        /// {"OK","ERR"} and the message "ERR 5" give index 1.
        /// </summary>
        public string ReceiveUntilContains(string[] entries, out int index)
        {
            if (state != PortState.Opened)
            {
                Logger.Log.WarnFormat("SerialDriver # ReceiveWL # State is not initial. Current state is {0}", state);
                throw new DriverUninitializedException();
            }

            StringBuilder stringBuilder = new StringBuilder();
            IEnumerable<int> indexes;

            do
            {
                string currentData = Receive();

                stringBuilder.Append(currentData);
                // A lazy query over the captured message; Count and ElementAt below each run it
                // again.
                indexes = entries.Select((entry, ind) => currentData.Contains(entry) ? (int?)ind : null).Where(ind => ind.HasValue).Select(ind => ind.Value);

            } while (indexes.Count() <= 0);

            index = indexes.ElementAt(0);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Write message to serial port
        /// </summary>
        /// <param name="message">Message to send</param>
        public void Send(string message)
        {
            if (state != PortState.Opened)
            {
                throw new DriverUninitializedException();
            }

            // Writes through the port before logging, so a failed write throws and is not logged.
            port.Write(message);

            Logger.Log.DebugFormat("CU -> Serial # {0}", AnswerFormats.FormatAnswerString(message));
        }

        /// <summary>
        /// Backing field of ConnectionLost, raised from DeInit and changed with the same
        /// compare-exchange loop as MessageReceived.
        /// </summary>
        private ConnectionLostHandler _connectionLost;

        public event ConnectionLostHandler ConnectionLost
        {
            add
            {
                ConnectionLostHandler oldHandler;
                ConnectionLostHandler currentHandler = _connectionLost;
                do
                {
                    oldHandler = currentHandler;
                    ConnectionLostHandler newHandler = (ConnectionLostHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _connectionLost, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }

            remove
            {
                ConnectionLostHandler oldHandler;
                ConnectionLostHandler currentHandler = _connectionLost;
                do
                {
                    oldHandler = currentHandler;
                    ConnectionLostHandler newHandler = (ConnectionLostHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _connectionLost, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        /// <summary>
        /// Changes refreshInterval only; the listener applies the new value when the first byte of
        /// the next message arrives.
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
        #endregion

        /// <summary>
        /// Drops queued messages under the same lock as Receive, so the next Receive waits for new
        /// data.
        /// </summary>
        public void ClearMessages()
        {
            lock (this)
            {
                messageQueue.Clear();
            }

            Logger.Log.Debug("Messages cleared");
        }
    }
}
