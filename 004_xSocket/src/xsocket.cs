using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace xSocket
{
	public abstract class xClient 
	{
		/// ip adress
		public string IP;
				
		/// port
		public int Port;
		
		/// userdata
		private Object _userdata;
		
		/// debugflag
		public bool trace;
		
		/// client is a xuart OCDevice
		public bool IsDevice;
		
		
		/// <summary>
		/// x client constructor...
		/// </summary>
		public xClient()
		{
		}
			
		/// userdata getter/setter
		public Object Userdata {
			get {return _userdata;}
			set {_userdata = value;}
		}
		
		/// <summary>
		/// called after the client object is created from server
		/// </summary>
		/// <returns>true is the connection is usable
		/// false if the connection is not accepted otherwise
		///</returns>
		public abstract bool OnInit ();
		
		/// <summary>
		/// called after the connect attempt
		/// </summary>
		/// <param name='success'>
		/// true connected false connection failed.
		/// </param>
		public abstract void OnConnect (bool success);
		
		/// <summary>
		/// called after the client connection is closed
		/// </summary>
		public abstract void OnClose ();
		
		/// <summary>
		/// called if the client has received data
		/// </summary>
		/// <param name='buff'>received data</param>
		/// <param name='count'>number of received bytes</param>
		public abstract void OnReceive (byte[] buff, int count);
	} // xClient

	// data object passed via event callback issue
	public class xClientTCP : xClient
	{
		/// can be one of remote or server side tcpclient used .net socket object
		public TcpClient socket;
		
		/// receive buffer
		public byte[] recb;
		
		/// connect event
		private OnConnectDelegate  E_OnConnectHdl;
		public event OnConnectDelegate  OnConnectHdl
		{
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			add { E_OnConnectHdl += value; }
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			remove { E_OnConnectHdl -= value; }
		}
		public delegate void OnConnectDelegate (xClientTCP xclient, bool success); // new event type
			
		/// receive event
		private OnReceiveDelegate  E_OnReceiveHdl;
		public event OnReceiveDelegate  OnReceiveHdl
		{
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			add { E_OnReceiveHdl += value; }
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			remove { E_OnReceiveHdl -= value; }
		}
		public delegate void OnReceiveDelegate (xClientTCP xclient, byte[] buff, int count); // new event type
		
		/// close event
		private OnCloseDelegate E_OnCloseHdl;
		public event OnCloseDelegate  OnCloseHdl
		{
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			add { E_OnCloseHdl += value; }
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			remove { E_OnCloseHdl -= value; }
		}
		public delegate void OnCloseDelegate (xClientTCP xclient);
			
		/// read callback
		public AsyncCallback rcb = new AsyncCallback(OnReadCallback);
		
		/// write callback
		protected AsyncCallback wcb = new AsyncCallback(OnWriteCallback);
			
		/// event raise flag
		protected bool PropagateCloseDone;
		
		
		/// Server reference
		private xServer xServer;
		
		
		private OnDataSentFromWriteQueueDelegate E_OnDataSentFromWriteQueue;
		public event OnDataSentFromWriteQueueDelegate OnDataSentFromWriteQueue
		{
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			add { E_OnDataSentFromWriteQueue += value; }
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			remove { E_OnDataSentFromWriteQueue -= value; }
		}
		public delegate void OnDataSentFromWriteQueueDelegate ();
		
		private object TransmitLock = new object();
		
		private int BeginWriteCounter;
		
		
		private Queue<byte> wq;
		
		/// <summary>
		/// maximum writequeu size, default 3000
		/// </summary>
		public int maxWriteQueueSize = 3000;
		
		/// <summary>
		/// xClientTCP empty constructor default buffer size 3072
		/// </summary>
		/// <remarks>
		/// the segment size bdc 8051 use a 1536 single segment size
		/// this will cuase problems if segments sizes mismatch at both
		/// ends of the communication link. </remarks>
		public xClientTCP () 
		{
			recb = new byte[3072];
			
		}
		
		/// <summary>
		/// xClientTCP constructor with sepcified buffer size
		/// </summary>
		/// <remarks>
		/// the segment size bdc 8051 use a 1536 single segment size
		/// this will cuase problems if segments sizes mismatch at both
		/// ends of the communication link. </remarks>
		public xClientTCP (int buffersize) 
		{
			recb = new byte[buffersize];			
		}
		
		
		
		/// <summary>
		/// called after the client object is created from server
		/// </summary>
		/// <returns>true is the connection is usable
		/// false if the connection is not accepted otherwise
		/// </returns>
		public override bool OnInit ()
		{
			return true;
		}
		
		/// <summary>
		/// attach a tcpclient
		/// </summary>
		/// <param name='sock'>the socket connection to the client</param>
		/// <param name='serv'> Server Reference</param>
		public void AttachChannel (TcpClient sock, xServer serv)
		{
			socket = sock;
			xServer = serv;
		}
		
		/// <summary>
		/// EndPoint for local socket
		/// </summary>
		public EndPoint LocalEndPoint {
			get { return socket.Client.LocalEndPoint; }
		}
		
		/// <summary>
		/// EndPoint for remote socket client
		/// </summary>
		public EndPoint RemoteEndPoint {
			get { return socket.Client.RemoteEndPoint; }
		}
			
		/// <summary>
		/// Network channel for this client connection
		/// </summary>
		public NetworkStream Channel {
			get {
				try{
					return socket.GetStream();
				}
				
				catch(System.ObjectDisposedException){
					return null;
				}
				catch(System.InvalidOperationException){
					return null;
				}
				
			}
		}
			
		/// <summary>
		/// Send BeginRead to channel
		/// </summary>
		/// <remarks>
		/// wait for Begin wakeup with AsyncCallback ending in DoRead
		/// </remarks>
		public virtual void BeginRead ()
		{
			if (trace) Console.Write (" br ");
			try {
				// Only one byte is requested so the callback fires as soon as any data arrives.
				// The rest of what is already buffered is pulled synchronously in the read
				// callback.
				Channel.BeginRead (recb, 0, 1, rcb, this);
			} catch (Exception e) {
				catchException(e, "BeginRead");
				if (! PropagateCloseDone) {
					OnClose ();
					PropagateCloseDone = true;
				}
			}
		}
			
		/// <summary>
		/// Read xcallback.
		/// </summary>
		/// <remarks>
		/// called by async begin read
		/// do a read and generate the OnReceive callback
		/// </remarks>
		private static void OnReadCallback (IAsyncResult ar)
		{
			// Runs on an I/O completion thread. When the server has a read queue, the result is
			// handed to the background worker without ending the read, and the worker calls
			// EndRead instead.
			xClientTCP myClient = (xClientTCP)ar.AsyncState;
			if (myClient.trace) Console.Write (" rc ");
			if (myClient.xServer != null && myClient.xServer.Q_ReadResults != null) {
				myClient.xServer.Q_ReadResults.Push(ar, false);
				return;
			}
			
			int count;
			int drainedCount =0;
			int total_bytes=0;
			
			try {
				count = myClient.Channel.EndRead (ar);
				
				// A first read of zero bytes means the peer closed, so no extra read is attempted.
				// Otherwise the bytes already waiting are read in after the first one, starting at
				// index 1.
				if(count != 0 && myClient.socket.Available > 0)
				{
					total_bytes=myClient.socket.Available;
				
					// The follow-up read starts at offset 1, so at most recb.Length - 1 bytes fit.
					// With a 3072-byte buffer and 5000 bytes available, 3071 are read, giving
					// count 3072, and the rest waits for the next BeginRead.
					if(total_bytes < myClient.recb.Length)
						drainedCount =  myClient.Channel.Read(myClient.recb, 1, total_bytes);
					else
						drainedCount =  myClient.Channel.Read(myClient.recb, 1, myClient.recb.Length - 1);
				}
				count = count + drainedCount;
					
			} catch (Exception e) {
				catchException(e, "OnReadCallback");
				count = 0;
			}
				
			// A count of zero covers both a clean remote close and an exception, and both end in
			// Close.
			if (count > 0)
				myClient.DoRead (count);
			else
				myClient.Close ();
		}
			
		/// <summary>
		/// write a buffer to the socket
		/// </summary>
		/// <param name='buff'> buffer</param>
		/// <param name='count'> number of bytes to transmit</param>
		public void Write (byte[] buff, int count)
		{
			if (!(buff == null) & count > 0) {
				try {
					Channel.Write (buff, 0, count);
				} catch (Exception e) {
					catchException(e, "Write");
					if (! PropagateCloseDone) {
						OnClose ();
						PropagateCloseDone = true;
					}
				}
			}
		}
			
		/// <summary>
		///  write ascii string to client
		/// </summary>
		/// <param name='s'>string to write</param>
		public void Write (string s)
		{
			byte[] ba = System.Text.Encoding.Default.GetBytes (s);
			Write (ba);
		}
			
		/// <summary>
		///  write byte array to client
		/// </summary>
		/// <param name='buff'>data to write</param>
		public void Write (byte[] buff)
		{
			if (buff != null)
				Write (buff, buff.Length);
		}
		
		/// <summary>
		/// test the state of transmit queue
		/// </summary>
		/// <returns>available or full</returns>
		public QueueState getQueueState()
		{
			// With no queue created yet, the state always reports available.
			if (wq == null || wq.Count <= (maxWriteQueueSize / 2))
					return QueueState.available;
			
			return QueueState.full;
		}
		
		public enum QueueState :int {available, full, Queued = available};
		
		
		public static Dictionary<string, myExceptionData> ExceptionErrorList = new Dictionary<string, myExceptionData>();
		
		public class myExceptionData
		{
			public int count=1;
			public string msg;
			public string firstHappenTimestamp;
			public string firstHappenTimestampTicks;
		}
		/// <summary>
		/// see if we seen this exception before
		/// </summary>
		/// <param name="e">Exception</param>
		public static void catchException(Exception e, string caller)
		{
			myExceptionData ue;
			// The key combines the calling method and the exception type. Only the first
			// occurrence keeps its message and timestamps, and repeats only increase count. The
			// dictionary is shared by all clients, so every access is locked.
			lock(ExceptionErrorList)
			{
				if(ExceptionErrorList.TryGetValue(caller+": "+e.GetType(), out ue))
				{
					ue.count++;
				}
				else
				{
					ue = new myExceptionData();
					ue.firstHappenTimestampTicks = DateTime.Now.Ticks.ToString();
					ue.firstHappenTimestamp = DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString();
					ue.msg = e.ToString();
					ExceptionErrorList.Add(caller+": "+e.GetType(), ue);
				}
			}
		}
		
		/// <summary>
		/// write ascii string to client with queueing and buffering
		/// and buffer management (throttle)
		/// </summary>
		/// <param name="s">ascii string</param>
		public void WriteQueued(string s)
		{
			byte[] ba = System.Text.Encoding.Default.GetBytes (s);
			WriteQueued (ba);
		}
		
		/// <summary>
		/// write byte array to client with queuing and buffering
		/// and buffer management (throttle)
		/// </summary>
		/// <param name="buff">byte array</param>
		public QueueState WriteQueued (byte[] buff)
		{
			return WriteQueued (buff, buff.Length);
		}
		
		/// <summary>
		/// write byte array to client with queuing and buffering
		/// and buffer management (throttle)
		/// </summary>
		/// <param name="buff">byte array</param>
		public QueueState WriteQueued (byte[] buff, int count)
		{
			if (wq == null) {
				// The queue is created lazily on first use. OnWriteCallback locks wq, so it must
				// only run after a queued write, never after plain Write.
				wq = new Queue<byte>(maxWriteQueueSize);
			}
			lock(wq)
			{
				if (count > buff.Length)
					count = buff.Length;
				for (int n = 0; n < count; n++) {
	                wq.Enqueue (buff[n]);
				}
				
				// Throttle signal: the queue counts as full above half its capacity. With the
				// default 3000, 1501 queued bytes report full, but the bytes are still enqueued.
				// The capacity is only a threshold, not a hard limit.
				QueueState qs = (wq.Count > (maxWriteQueueSize / 2) ? QueueState.full : QueueState.available);
				
				// BeginWriteCounter above zero means a write chain is already running. Its
				// callback will drain the newly queued bytes, so no second BeginWrite is started.
				if (BeginWriteCounter > 0)
					return qs;
			
				// do not wait for BeginWrite callback
				try{
					// A zero-length BeginWrite only starts the chain. OnWriteCallback then takes
					// the real data from the queue on a pool thread.
					byte[] emptyBuff = new byte[0];
					Interlocked.Increment (ref BeginWriteCounter);
					Channel.BeginWrite(emptyBuff, 0, emptyBuff.Length, wcb, this);
				}
				catch(Exception ex){
					catchException(ex, "WriteQueued");
					wq.Clear();
					if (! PropagateCloseDone) {
						OnClose ();
						PropagateCloseDone = true;
					}
				}
				return qs;
			}
		}
		
		/// <summary>
		/// OnWrite callback
		/// </summary>
		private static void OnWriteCallback (IAsyncResult ar)
		{
			xClientTCP myClient = (xClientTCP)ar.AsyncState;
			if (myClient.trace) Console.Write (" wb ");
			try {
				myClient.Channel.EndWrite(ar);
				byte[] buff;
				lock(myClient.wq)
				{			
					// The counter drops once this write has ended and rises again below if another
					// chunk is sent. It returns to zero only when the queue is empty, which lets
					// the next WriteQueued start a new chain.
					Interlocked.Decrement (ref myClient.BeginWriteCounter);
					if (myClient.wq.Count > 0) {
						// Each chained write sends at most 16384 bytes. With 40000 queued, the
						// chunks are 16384, 16384 and then 7232.
						if (myClient.wq.Count > 16384) {
						    buff = new byte[16384];
						    for (int n = 0; n < 16384; n++)
						        buff[n] = myClient.wq.Dequeue();
						}
						else
						{
						    buff = myClient.wq.ToArray();
							myClient.wq.Clear();
						}
						Interlocked.Increment (ref myClient.BeginWriteCounter);
						// This is raised under the wq lock. A handler that calls WriteQueued on
						// the same thread re-enters the lock, and its bytes are picked up by the
						// next callback.
						if(myClient.E_OnDataSentFromWriteQueue != null){
							myClient.E_OnDataSentFromWriteQueue();
						}

						if (myClient.Channel != null) {
							myClient.Channel.BeginWrite (buff, 0, buff.Length, myClient.wcb, myClient);
						} else {
							Console.WriteLine ("ch = null");
						}
					}
					
				}
			}catch (Exception e) {
				catchException(e, "OnWriteCallback");
				if (! myClient.PropagateCloseDone) {
					myClient.OnClose ();
					myClient.PropagateCloseDone = true;
				}
			}
			
		}
			
		/// <summary>
		/// DoRead to client
		/// </summary>
		/// <param name='count'>how many bytes</param>
		public void DoRead (int count)
		{
			OnReceive (recb, count);
			BeginRead ();
		}
		/// <summary>
		/// close tcp client connection
		/// </summary>
		public void Close ()
		{
			// PropagateCloseDone makes sure OnClose, and with it server removal and the close
			// event, runs only once across read, write and explicit close paths.
			if (! PropagateCloseDone) {
				OnClose ();
				PropagateCloseDone = true;
			}
			socket.Close();
		}
			
		/// <summary>
		/// connect to remote xserver
		/// </summary>
		/// <param name='addr'>ip address</param>
		/// <param name='port'>port</param> 
		public void BeginConnect(IPAddress addr, int port)
		{
			IP = addr.ToString();
			Port = port;
			// The flag is reset so a client object reused for a new connection can report close
			// again.
			PropagateCloseDone = false;
			socket = new TcpClient();
			try{
				socket.BeginConnect (addr, port, new AsyncCallback (OnConnectCallback), this);
			}catch(Exception) {
				OnConnect(false);
			}
		}
			
		/// <summary>
		/// connect async callback
		/// </summary>
		private void OnConnectCallback (IAsyncResult ar)
		{
			xClientTCP myClient = (xClientTCP)ar.AsyncState;
			try {
				myClient.socket.EndConnect (ar);				
				myClient.OnConnect (true);
			} catch (Exception e) {
				catchException(e, "OnConnectCallback");
				myClient.OnConnect (false);
			}
			
		}
		
		#region Callbacks

		public override void OnConnect (bool success)
		{
			if (E_OnConnectHdl != null)
				E_OnConnectHdl (this, success);
			// Reading starts only after subscribers have seen the connect, so handlers are
			// attached before the first OnReceive.
			if (success)
				BeginRead ();
		}

		/// <summary>
		/// OnReceive data
		/// </summary>
		public override void OnReceive (byte[] buff, int count)
		{
			if (E_OnReceiveHdl != null)
				E_OnReceiveHdl (this, buff, count);
		}

		/// <summary>
		/// OnClose called on disconnect
		/// </summary>
		public override void OnClose ()
		{
			// Removing the client here keeps the server list in step with connections however they
			// end. Exceptions from removal are swallowed so the close event is still raised.
			if(this.xServer != null){
				try {
					this.xServer.RemoveClient(this);
				}
				catch {}
			}
			if (E_OnCloseHdl != null)
				E_OnCloseHdl (this);
		}
		
		#endregion
	} // xClientTCP

	
	/// <summary>
	/// xServer base class 
	/// </summary>
	public class xServer
	{		
		/// <summary>trace flag</summary>
		public bool trace = false; 

        public SyncQueue<IAsyncResult> Q_ReadResults = null;

		/// <summary>
		/// empty constructor
		/// </summary>
		public xServer ()
		{
		}
		
		private List<xClient> clients = new List<xClient> ();
		
		/// <summary>
		/// add a client object into client list
		/// </summary>
		/// <param name='client'>xClient</param>
		public void AddClient (xClient client)
		{
			lock (clients)
				clients.Add (client);
		}

		/// <summary>
		/// remove client from list
		/// </summary>
		/// <param name='client'>xClient to remove</param>
		public void RemoveClient (xClient client)
		{
			lock (clients)
				clients.Remove (client);
		}
	}

	public class xServerTCP<T> : xServer where T : xClientTCP, new ()
	{
		public delegate void OnClientConnectDelegate (T xclient);	// new event type

		private OnClientConnectDelegate E_OnClientConnect;	// the event itself
		public event OnClientConnectDelegate OnClientConnect
		{
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			add { E_OnClientConnect += value; }
			[ MethodImpl(MethodImplOptions.Synchronized) ] 
			remove { E_OnClientConnect -= value; }
		}
		
		// the listener
		private TcpListener listener;
		
		
		public string Name = "";
	    
		/// <summary>
		/// xserver constructor 
		/// </summary>
		/// <param name='addr'>ip address</param>
		/// <param name='port'>port to listen to</param>
		public xServerTCP (IPAddress addr, int port)
		{
			listener = new TcpListener (addr, port);
		}
			
		/// <summary>
		/// start listening for incoming clients
		/// </summary>
		public void Start (bool useBufferedRecv)
		{
			if (useBufferedRecv) {
                // The queue is created before the listener starts so accepted clients find it
                // already in place. OnReadCallback checks for it to choose the worker path.
                Q_ReadResults = new SyncQueue<IAsyncResult>("xServerTCP");
                Q_ReadResults_Worker = new BackgroundWorker();
                Q_ReadResults_Worker.DoWork += Q_ReadResults_DoWork;
                Q_ReadResults_Worker.RunWorkerCompleted += Q_ReadResults_Worker_RunWorkerCompleted;
                Q_ReadResults_Worker.WorkerSupportsCancellation = true;
				Q_ReadResults_Worker.RunWorkerAsync();
			}

			try {
				listener.Start ();
			} catch {
                Console.WriteLine("!!! unable to start Server on: " + listener.LocalEndpoint + " !!!");
                StaticLog.LogConnector.LogWrite("unable to start Server on: " + listener.LocalEndpoint + " !", System.Diagnostics.EventLogEntryType.Warning);
			}
			BeginAccept ();
		}

        void Q_ReadResults_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Console.WriteLine(Q_ReadResults.ToString() + "  THREAD END");
            System.Console.WriteLine("E" + (e.Error != null ? e.Error.StackTrace : null));
            System.Console.WriteLine("C" + e.Cancelled);
        }
		
		public void Stop ()
		{
			listener.Stop();
            // The worker stops in two steps. CancelAsync sets the flag, and AbortAsync wakes a Pop
            // that is blocked so the loop can see the flag.
            if (Q_ReadResults_Worker != null)
            {
                Q_ReadResults_Worker.CancelAsync();
				Q_ReadResults.AbortAsync();
				Q_ReadResults.Clear();
            }
		}
		
		/// <summary>
		/// stop only listener and do not touch client connections.
		/// </summary>
		public void StopListener ()
		{
			try {listener.Stop();} catch {}
		}
		
		/// <summary>
		/// begin accept next tcp client
		/// </summary>
		private void BeginAccept ()
		{
			try {
				listener.BeginAcceptTcpClient (new AsyncCallback (OnAcceptCallback), this);
			} catch (Exception) {
			}
		}

		/// <summary>
		/// handle async accepted tcp client
		/// </summary>
		/// <param name='ar'>async result</param>
		private void OnAcceptCallback (IAsyncResult ar)
		{
			TcpClient clt;
			try {
				clt = listener.EndAcceptTcpClient (ar);
				// T must have a parameterless constructor, so the channel and server reference are
				// attached afterwards. The OnInit result is not acted on, and reading starts in
				// any case.
				T Client = new T ();
				Client.AttachChannel (clt, this);	// xserver und xclienttcp sind bekannnt
				Client.trace = trace;
				Client.OnInit ();
				if (E_OnClientConnect != null)            
					E_OnClientConnect (Client);
				// AddClient comes before BeginRead, so a read that fails at once removes a client
				// that is already in the list.
				AddClient (Client);
				Client.BeginRead ();
			} catch (Exception) {
			}
			// The next accept is posted even when handling this client threw. Otherwise the
			// listener would stop taking connections.
			BeginAccept();		// wait for next one
		}


        BackgroundWorker Q_ReadResults_Worker;

        private void Q_ReadResults_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker w = (BackgroundWorker)sender;

            IAsyncResult ar;
            int count;
            int drainedCount;
            int total_bytes;

            while (!w.CancellationPending)
            {
                // Pop blocks until an item arrives or AbortAsync is called. After an abort it
                // returns default(T), and the cancellation check below must come before ar is
                // used.
                ar = Q_ReadResults.Pop();

                if (w.CancellationPending)
                {
                    break;
                }

                T myClient = (T)ar.AsyncState;

                drainedCount = 0;
                total_bytes = 0;

                try
                {
                    count = myClient.Channel.EndRead(ar);

                    // This is the same one-byte-then-drain logic as OnReadCallback. The two must
                    // stay identical, because a client's reads go through exactly one of them
                    // depending on whether the server queue exists.
                    if (count != 0 && myClient.socket.Available > 0)
                    {
                        total_bytes = myClient.socket.Available;

                        if (total_bytes < myClient.recb.Length)
                            drainedCount = myClient.Channel.Read(myClient.recb, 1, total_bytes);
                        else
                            drainedCount = myClient.Channel.Read(myClient.recb, 1, myClient.recb.Length - 1);
                    }
                    count = count + drainedCount;

                }
                catch (Exception)
                {
                    count = 0;
                }

                if (count > 0)
                    myClient.DoRead(count);
                else
                    myClient.Close();
            }
        }

	} // xServerTCP

    /// <summary>
    /// Synced queue for generic type
    /// </summary>
    /// <typeparam name="T">Generic type</typeparam>
    public class SyncQueue<T>
    {
        private LinkedList<T> q = new LinkedList<T>();
        private object thisLock = new object();
        private ManualResetEvent Evt = new ManualResetEvent(false);
        private bool asyncAborted;
		private string name = "";
		
        public SyncQueue(string name)
        {
            this.name = name;
        }

        public void AbortAsync()
        {
            lock (thisLock)
            {
                asyncAborted = true;
                Evt.Set();
            }
        }

        public void EnableAsync()
        {
            lock (thisLock)
            {
                asyncAborted = false;
            }
        }

        public int Count()
        {
            lock (thisLock)
            {
                return q.Count;
            }
        }

        public void Clear()
        {
            lock (thisLock)
            {
                q.Clear();
            }
        }
		
		public void SetName(string name)
		{
			this.name = name;
		}
		
		public override string ToString ()
		{
			return "name="+name+", count="+q.Count; 
		}

        public void Push(T item, bool fast)
        {
            lock (thisLock)
            {
				// Above 40000 items this only logs. Push never blocks or drops items.
				if(q.Count > 40000)
				{
					Console.WriteLine("SyncQueue.push " +ToString());
				}
				
                // fast puts the item at the head, so it is served before older items. The server
                // always passes false, which keeps reads in order.
                if (fast)
                    q.AddFirst(item);
                else
                    q.AddLast(item);
                Evt.Set();
            }
        }

        public T Pop()
        {
            // The event is reset when the queue looks empty so WaitOne blocks. The count is looked
            // at again under the lock, so a Push in between keeps its signal.
            if (Count() == 0)
            {
                lock (thisLock)
                {
                    if (q.Count == 0)
                        Evt.Reset();
                }
            }

            while (true)
            {
                // After an abort the wait is skipped and the loop breaks right away, so every
                // later Pop returns default(T) until EnableAsync is called.
                if (! asyncAborted)
                    Evt.WaitOne();
                lock (thisLock)
                {
                    if (! asyncAborted)
                    {
                        if (q.First != null)
                        {
                            T Item = q.First.Value;
                            q.RemoveFirst();
                            return Item;
                        }
                        else
                        {
                            // The event was set but the item is gone, taken by another consumer,
                            // so it is reset and the wait resumes.
                            Evt.Reset();
                            continue;
                        }
                    }
                }
                break;
            }

            return default(T);
        }
    }
} // xSocket
