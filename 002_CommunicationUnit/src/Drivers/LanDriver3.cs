/*
 * Connects as a TCP client to a device at an IPv4 address and port, splits the incoming byte
 * stream into text answers, and hands those answers to callers through a queue and an event. Init
 * starts an asynchronous connect and waits until the callback moves the state to Connected or back
 * to Initial. On success the callback starts a listener thread and, when pinging is on, a checker
 * thread. The listener treats a run of read timeouts as the end of an answer, enqueues the text
 * and raises MessageReceived, and Receive takes answers from that queue. DeInit aborts the
 * threads, closes the socket and returns the state to Initial.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace CommunicationUnit.Drivers
{
	/// <summary>
	/// Lan driver 
	/// Used to shorten waiting answer timeout
	/// </summary>
	internal class LanDriver3: IDriver
	{
		//Delegates for events
		public delegate void MessageReceivedHandler(string message);

		//Event handlers 
		public event MessageReceivedHandler MessageReceived;
		
		/// <summary>
		/// Connection lifecycle. The field starts at Initial, the enum's default value, and later
		/// changes go through changeState.
		/// </summary>
		private enum State
		{
			Initial, 
			Connecting,
			Connected,
			ModeChanging,
			Disconnecting
		}
		
		//Delegates
		
		private delegate void StateChangedHandler(State oldState, State newState);
		
		//Events
		
		private event StateChangedHandler State2Initial;
		/// <summary>
		/// Raised synchronously by changeState on entering Connected or Initial. Init, Receive and
		/// Send attach one-shot handlers that detach themselves when they run.
		/// </summary>
		private event StateChangedHandler State2Connected;
		
		//Fields
		
		private State state;
		private string serverIP;
		private int serverPort;
		/// <summary>
		/// Milliseconds. It limits the wait for the first chunk of each later answer and the wait
		/// in Receive, and ReadInterval exposes it.
		/// </summary>
		private int receiveTimeout;
		/// <summary>
		/// Milliseconds. It is the socket timeout until the first answer arrives and the limit on
		/// Init's wait.
		/// </summary>
		private int connectionTimeout;
		/// <summary>
		/// Milliseconds. It is the socket timeout between chunks once an answer has started, and
		/// the pause after the connection breaks.
		/// </summary>
		private int refreshInterval;
		private Thread listenThread;
		private Thread checkConnectionThread;
		
		/// <summary>
		/// One socket serves the driver for its whole life. It is also the lock that keeps listener
		/// reads apart from DeInit's shutdown.
		/// </summary>
		private Socket client = 
			new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		/// <summary>
		/// Holds complete answers from the listener thread, which Receive takes in arrival order.
		/// </summary>
		private Queue<string> messageQueue = new Queue<string>();



		/// <summary>
		/// Only stores settings and creates the threads; connectCallback starts them once the
		/// connection is up.
		/// </summary>
		public LanDriver3(string serverIP, int serverPort, bool useSSL, 
		                  int receiveTimeout, int connectionTimeout, int refreshInterval, bool usePing)
		{
			this.serverIP = serverIP;
			this.serverPort = serverPort;
			this.receiveTimeout = receiveTimeout;
			this.connectionTimeout = connectionTimeout;
			this.refreshInterval = refreshInterval;
			client.ReceiveTimeout = connectionTimeout;
			client.SendTimeout = connectionTimeout;

			if (usePing)
			{
				// This is null when pinging is off; connectCallback and DeInit test for that
				// before starting or aborting the thread.
				checkConnectionThread = new Thread(connectionChecker);
			}

			listenThread = new Thread(listener);
		}

		/// <summary>
		/// Once a second while Connected, sends up to 10 pings of up to 1000 ms each and stops at
		/// the first success. If all 10 fail it calls DeInit, so a silent peer is detected within
		/// about 11 seconds.
		/// </summary>
		private void connectionChecker()
		{
			while (true)
			{
				Thread.Sleep(1000);

				if (state != State.Connected)
				{
					break;
				}

				bool isOk = false;
				for (int i = 0; i < 10; ++i)
				{
					Ping pingSender = new Ping ();
					// Sets a TTL of 128 and do-not-fragment; the pings carry a 32-byte zero
					// payload.
					PingOptions options = new PingOptions (128, true);
					byte[] data = new byte[32];

					PingReply reply = pingSender.Send(serverIP, 1000, data, options);

					if (reply != null && reply.Status == IPStatus.Success)
					{
						isOk = true;
						break;
					}

					Logger.Log.Debug("Lan driver # Ping was unsuccessful");
				}

				if (!isOk)
				{
					Logger.Log.Debug("Lan driver # Checking connection... Disconnected");

					// DeInit leaves this thread running; the loop ends at its next state check.
					DeInit();
				}
				else
				{
					Logger.Log.Debug("Lan driver # Checking connection... Connected");
				}
			}
		}
		
		/// <summary>
		/// Handlers run on the calling thread. Any move into Initial from another state also raises
		/// ConnectionLost, for example Connecting to Initial after a failed connect, or
		/// Disconnecting to Initial at the end of DeInit.
		/// </summary>
		private void changeState(State newState)
		{
			Logger.Log.DebugFormat("Lan driver 3 # State # {0} -> {1}", state, newState);
			State oldState = state;
			state = newState;
			if (state == State.Initial && State2Initial != null)
			{
				State2Initial(oldState, state);
			}
			else if (state == State.Connected && State2Connected != null)
			{
				State2Connected(oldState, state);
			}
			
			//Если нарушена логика подключения, то передадим событие
			if (state == State.Initial && oldState != State.Initial && ConnectionLost != null)
			{
				ConnectionLost("Connection lost");
			}
		}

		/// <summary>
		/// Splits the stream into answers by silence. Example with refreshInterval 100: after the
		/// last chunk, five timeouts of 100 ms, about 500 ms of quiet, close the answer. Timeouts
		/// before any data has arrived are not counted, so the thread keeps waiting for an answer
		/// to start.
		/// </summary>
		private void listener()
		{
			var buffer = new byte[1024];
			bool firstTime = true;
			var sb = new StringBuilder();
			const int TryCount = 5;
			int currentTry = 0;

			while (state == State.Connected)
			{
				// Held across each blocking read, so DeInit's shutdown and close run only between
				// reads.
				lock (client)
				{
					// The state may have changed while waiting for the lock; continue goes back to
					// the while test, which then ends the loop.
					if (state != State.Connected)
					{
						continue;
					}

					if (currentTry < TryCount)
					{
						if (!firstTime && currentTry != 0)
						{
							Logger.Log.DebugFormat("Lan driver 3 # Try {0}", currentTry);
						}

						try
						{
							int readBytes = client.Receive(buffer);
							if (readBytes == 0)
							{
								// The device closed the connection: ends the answer as a socket error does.
								throw new SocketException((int)SocketError.ConnectionReset);
							}

							// Each byte is reduced modulo 128 to stay within 7-bit ASCII, so 0xC1
							// becomes 0x41 ('A') rather than the '?' the ASCII decoder would give.
							var str = Encoding.ASCII.GetString(buffer.Select(bt => (byte)(bt % 128)).ToArray(), 0, readBytes);
							sb.Append(str);

							Logger.Log.DebugFormat("Lan driver 3 # Received part: {0}", str);
						}
						catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
						{	
							// A timeout counts towards ending the answer only after data has
							// begun.
							if (!firstTime)
							{
								++currentTry;
							}

							continue;
						}
						catch (SocketException)
						{
							Logger.Log.DebugFormat("Lan driver 3 # IOException # TryNum {0}", currentTry);
							currentTry = 0;

							var msg = sb.ToString();
							if(!string.IsNullOrEmpty(msg))
							{
								Logger.Log.DebugFormat("Lan driver 3 # Message # {0}", Answers.AnswerFormats.FormatAnswerString(msg));
								
								lock (this)
								{
									messageQueue.Enqueue(msg);
								}
								
								//Если на MessageReceved есть подписчик, то генерируем событие
								if (MessageReceived != null)
								{
									MessageReceived(msg);
								}
							}

							sb.Clear();
							firstTime = true;
							client.ReceiveTimeout = receiveTimeout;
							client.SendTimeout = receiveTimeout;
							Thread.Sleep(refreshInterval);

							// The connection is closed or broken and no more data can come, so the
							// loss is reported and the listener ends.
							if (ConnectionLost != null)
							{
								ConnectionLost("Connection lost");
							}

							break;
						}

						// After the first chunk of an answer, later reads wait only
						// refreshInterval.
						if (firstTime)
						{
							firstTime = false;
							client.ReceiveTimeout = refreshInterval;
							client.SendTimeout = refreshInterval;
							Logger.Log.DebugFormat("Lan driver 3 # Reading started");
						}

						// Any chunk resets the count, so only consecutive timeouts end an answer.
						currentTry = 0;
					}
					else
					{
						// Reached after five consecutive timeouts. The gathered text is published
						// as one answer, and the state is reset so the next answer starts with a
						// receiveTimeout wait.
						currentTry = 0;
						var msg = sb.ToString();
						if (!string.IsNullOrEmpty(msg))
						{
							Logger.Log.DebugFormat("Lan driver 3 # Message # {0}", Answers.AnswerFormats.FormatAnswerString(msg));
							messageQueue.Enqueue(msg);
							
							//Если на MessageReceved есть подписчик, то генерируем событие
							if (MessageReceived != null)
							{
								MessageReceived(msg);
							}
						}

						sb.Clear();
						firstTime = true;
						client.ReceiveTimeout = receiveTimeout;
						client.SendTimeout = receiveTimeout;
						continue;
					}
				}
			}
		}
		
		/// <summary>
		/// Attaches both one-shot handlers and starts the connect while holding lock(this).
		/// connectCallback takes the same lock, so it cannot change state before the handlers are
		/// attached. Init fails when the state is not Initial, when nothing fires within
		/// connectionTimeout, or when the callback ends in Initial.
		/// </summary>
		public DriverOperationResult Init()
		{
			Logger.Log.Debug("Lan driver 3 # Init");
			
			var waiter = new AutoResetEvent(false);
			bool isSuccessful = false;
			StateChangedHandler connectedHandler = null;
			StateChangedHandler initialHandler = null;
			
			lock (this)
			{
				if (state != State.Initial)
				{
					Logger.Log.WarnFormat("Lan driver 3 # Init # State is not initial. Current state is {0}", state);
					return new DriverOperationResult(false)
					{
						Message = "Already connected"
					};
				}
				
				connectedHandler = delegate
				{ 
					State2Connected -= connectedHandler;
					State2Initial -= initialHandler;
					isSuccessful = true;
					waiter.Set();
				};
				initialHandler = delegate
				{ 
					State2Connected -= connectedHandler;
					State2Initial -= initialHandler;
					isSuccessful = false;
					waiter.Set();
				};
				
				State2Connected += connectedHandler;
				State2Initial += initialHandler;
				
				changeState(State.Connecting);
				
				// serverIP must be a literal address, because IPAddress.Parse throws on a host
				// name.
				client.BeginConnect(new IPEndPoint(IPAddress.Parse(serverIP), serverPort), connectCallback, 
				                    this);
			}
			
			// The wait happens outside the lock so that connectCallback can enter it.
			var isSignaled = waiter.WaitOne(connectionTimeout);
			
			if (!isSignaled)
			{
				Logger.Log.Warn("Lan driver 3 # Init # Connection failed. Timeout");
				return new DriverOperationResult(false)
				{
					Message = "Connection failed. Timeout"
				};
			}
			
			if (!isSuccessful)
			{
				Logger.Log.Warn("Lan driver 3 # Init # Connection failed");
				return new DriverOperationResult(false)
				{
					Message = "Connection failed"
				};
			}
			
			Logger.Log.Debug("Lan driver 3 # Init # Connected");
			
			return new DriverOperationResult(true);
		}
		
		/// <summary>
		/// Runs on a thread-pool thread. EndConnect is called only while still Connecting.
		/// Otherwise, or when EndConnect throws, the driver returns to Initial, which wakes Init
		/// with a failure.
		/// </summary>
		private static void connectCallback(IAsyncResult ar)
		{
			LanDriver3 driver = ar.AsyncState as LanDriver3;
			bool isConnected = false;

			lock (driver)
			{
				if (driver.state == State.Connecting)
				{
					try
					{
						driver.client.EndConnect(ar);
						Logger.Log.DebugFormat("Lan driver 3 # connectCallback # Connected");
						isConnected = true;
					}
					catch (Exception exc)
					{
						Logger.Log.WarnFormat("Lan driver 3 # connectCallback # Exception: {0}", exc);
						isConnected = false;
					}
				}
				else
				{
					Logger.Log.WarnFormat("Lan driver 3 # connectCallback # State is not 'Connecting'. Current state is '{0}'", driver.state);
				}
			}

			if (isConnected)
			{
				// The state must change before the threads start, because both thread loops run
				// only while Connected.
				driver.changeState(State.Connected);

				if (driver.checkConnectionThread != null)
				{
					driver.checkConnectionThread.Start();
				}

				if (driver.listenThread != null)
				{
					driver.listenThread.Start();
				}
			}
			else
			{
				driver.changeState(State.Initial);
			}
		}
		
		/// <summary>
		/// Moving to Disconnecting first makes the thread loops see a state other than Connected.
		/// The final move to Initial also raises ConnectionLost and wakes any State2Initial waiter.
		/// </summary>
		public void DeInit()
		{
			Logger.Log.Debug("Lan driver 3 # DeInit");
			
			if (state == State.Initial)
			{
				Logger.Log.Warn("Lan driver 3 # DeInit # State is already initial");
				return;
			}

			changeState(State.Disconnecting);

			if (listenThread != null)
			{
				listenThread.Abort();
			}

			// Aborting the current thread would throw inside DeInit before the socket is closed,
			// so the checker is not aborted when it is the caller.
			if (checkConnectionThread != null && checkConnectionThread != Thread.CurrentThread)
			{
				checkConnectionThread.Abort();
			}

			lock (client)
			{
				if (client.Connected)
				{
					client.Shutdown(SocketShutdown.Both);
				}
				
				client.Close();

				changeState(State.Initial);
			}
		}
		
		/// <summary>
		/// Completes an asynchronous disconnect whose state object is the driver, then moves to
		/// Initial.
		/// </summary>
		private static void disconnectCallback(IAsyncResult ar)
		{
			LanDriver3 driver = ar.AsyncState as LanDriver3;
			
			driver.client.EndDisconnect(ar);
			driver.changeState(State.Initial);
		}
		
		public bool Connected 
		{ 
			get
			{
				return state == State.Connected;
			}
		}
			
		/// <summary>
		/// A new value takes effect at the listener's next answer boundary and at the next Receive
		/// wait.
		/// </summary>
		public int ReadInterval
		{
			get 
			{
				return receiveTimeout;
			}
			
			set 
			{
				receiveTimeout = value;
			}
		}
		
		/// <summary>
		/// When not Connected, waits up to receiveTimeout for a move to Initial and then throws
		/// whatever the outcome. Otherwise returns the oldest queued answer, or waits up to
		/// receiveTimeout for the next one.
		/// </summary>
		public string Receive()
		{
			if (state != State.Connected)
			{
				Logger.Log.WarnFormat("Lan driver 3 # ReceiveWL # State is not initial. Current state is {0}", state);
				
				Logger.Log.Debug("Lan driver 3 # Send # Waiting inital state");
				var swaiter = new AutoResetEvent(false);
				StateChangedHandler initialHandler = null;
				initialHandler = delegate
				{ 
					State2Initial -= initialHandler;
					swaiter.Set();
				};
				State2Initial += initialHandler;
				bool reachedInitial = swaiter.WaitOne(receiveTimeout);
				
				if (reachedInitial)
				{
					Logger.Log.Debug("Lan driver 3 # Send # State = Initial");
				}
				else
				{
					Logger.Log.Debug("Lan driver 3 # Send # State != Initial");
				}
				
				throw new Exceptions.DriverUninitializedException();
			}
			
			Logger.Log.Debug("Lan driver 3 # Receive");

			AutoResetEvent waiter;
			MessageReceivedHandler handler = null;

			//Проверка очереди, если она пустая, то подпишемся на событие.
			lock (this)
			{
				if (messageQueue.Count > 0)
				{
					var msgFromQueue = messageQueue.Dequeue();
					Logger.Log.DebugFormat("Lan driver 3 # Receive # Message # {0}", Answers.AnswerFormats.FormatAnswerString(msgFromQueue));
					return msgFromQueue;
				}
			
				waiter = new AutoResetEvent(false);
				handler = delegate
				{
					MessageReceived -= handler;
					waiter.Set();
				};

				MessageReceived += handler;
			}
			
			bool isSignaled = waiter.WaitOne(receiveTimeout);
			
			if (!isSignaled)
			{
				Logger.Log.WarnFormat("Lan driver 3 # Receive # Error. Timeout");
				throw new TimeoutException();
			}

			// The answer is taken from the queue, because the listener enqueues before raising the
			// event. If another caller dequeued it first, this call throws TimeoutException.
			lock (this)
			{
				if (messageQueue.Count > 0)
				{
					var msgFromQueue = messageQueue.Dequeue();
					Logger.Log.DebugFormat("Lan driver 3 # Receive # {0}", Answers.AnswerFormats.FormatAnswerString(msgFromQueue));
					return msgFromQueue;
				}

				Logger.Log.WarnFormat("Lan driver 3 # Receive # Error. Timeout");
				Logger.Log.DebugFormat("Lan driver 3 # Receive # Maybe, message has been already received.");
				throw new TimeoutException();
			}
		}
		
		/// <summary>
		/// Joins whole answers until at least length characters are gathered, then cuts the result
		/// to length and drops the surplus. Example: length 5 with answers "abc" and "defg" returns
		/// "abcde" and drops "g". Each inner Receive may throw TimeoutException.
		/// </summary>
		public string Receive(int length)
		{
			if (state != State.Connected)
			{
				Logger.Log.WarnFormat("Lan driver 3 # ReceiveWL # State is not initial. Current state is {0}", state);
				throw new Exceptions.DriverUninitializedException();
			}
			
			var sb = new StringBuilder();
			var str = Receive();
			sb.Append(str);
			while (sb.ToString().Length < length)
			{
				sb.Append(Receive());
			}
			return sb.ToString().Substring(0, length);
		}
		
		/// <summary>
		/// Only the latest answer is searched, not the joined text. index is the position in
		/// entries of the first entry it contains, so entries {"OK","ERR"} and an answer holding
		/// both give 0.
		/// </summary>
		public string ReceiveUntilContains(string[] entries, out int index)
		{
			if (state != State.Connected)
			{
				Logger.Log.WarnFormat("Lan driver 3 # ReceiveWL # State is not initial. Current state is {0}", state);
				throw new Exceptions.DriverUninitializedException();
			}
			
			var sb = new StringBuilder();
			IEnumerable<int> indexes;
			string currentData;
			do
			{
				currentData = Receive();
				sb.Append(currentData);
				indexes = entries.Select((entry, ind) =>
				                         {
				                         	if (currentData.Contains(entry))
				                         	{
				                         		return (int?)ind;
				                         	}
				                         	return null;
				                         })
					.Where(ind => ind.HasValue)
					.Select(ind => ind.Value);
			} while (indexes.Count() <= 0);
			
			index = indexes.ElementAt(0);
			return sb.ToString();
		}
		
		/// <summary>
		/// A SocketException raises ConnectionLost and returns without throwing, so the caller gets
		/// no error from Send.
		/// </summary>
		public void Send(string message)
		{
			Logger.Log.WarnFormat("Lan driver 3 # Send");
			
			lock (this)
			{
				if (state != State.Connected)
				{
					Logger.Log.WarnFormat("Lan driver 3 # Send # State is not initial. Current state is {0}", state);
					
					Logger.Log.Debug("Lan driver 3 # Send # Waiting inital state");
					var swaiter = new AutoResetEvent(false);
					StateChangedHandler initialHandler = null;
					initialHandler = delegate
					{ 
						State2Initial -= initialHandler;
						swaiter.Set();
					};
					State2Initial += initialHandler;
					bool reachedInitial = swaiter.WaitOne(receiveTimeout);
					
					if (reachedInitial)
					{
						Logger.Log.Debug("Lan driver 3 # Send # State = Initial");
					}
					else
					{
						Logger.Log.Debug("Lan driver 3 # Send # State != Initial");
					}
					
					throw new Exceptions.DriverUninitializedException();
				}
				
				try
				{
					// Characters outside ASCII are encoded as '?'.
					client.Send(Encoding.ASCII.GetBytes(message));
				}
				catch (SocketException)
				{
					Logger.Log.WarnFormat("Lan driver 3 # Send # SocketException");
					if(ConnectionLost != null)
					{
						ConnectionLost("Connectio was lost");
					}
					return;
				}
			}
			
			Logger.Log.DebugFormat("CU -> SUT # {0}", Answers.AnswerFormats.FormatAnswerString(message));
		}
		
		/// <summary>
		/// Raised by changeState on any move into Initial, by the listener when the socket breaks,
		/// and by Send on a socket error. It runs on whichever thread triggers it.
		/// </summary>
		public event ConnectionLostHandler ConnectionLost;
	}
}
