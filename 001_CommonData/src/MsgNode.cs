/*
 * Abstract base for an addressed endpoint with its own receive queue and a BackgroundWorker
 * consumer. Other code pushes messages into recvQ. After Start, the worker pops from the blocking
 * SyncQueue and passes each message to the subclass's OnRecvMsg while Enabled is true. Outgoing
 * messages go through the MsgController in mctrl, which must be set first. Stop wakes and cancels
 * the worker and drops pending messages; Renew also swaps in a fresh worker so Start can run
 * again.
 */
using System;

namespace CommonData
{
    public abstract class MsgNode
    {
        private string addr = "";
        public MsgController mctrl;
        public SyncQueue<Msg> recvQ = new SyncQueue<Msg>("MsgNode");
		private System.ComponentModel.BackgroundWorker recvQ_Worker = new System.ComponentModel.BackgroundWorker();
		public int LogMode = 1;

        public bool Enabled = true;
		/// <summary>
		/// Set when the worker thread starts, so callers can wait until the node consumes messages;
		/// this class never resets it.
		/// </summary>
		public System.Threading.ManualResetEvent MsgNodeReadyEvent = new System.Threading.ManualResetEvent(false);

		// Constructor
		public MsgNode(string _addr)
		{
			addr = _addr;
			recvQ.SetName(addr);

			recvQ_Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(recvQ_Worker_DoWork);
			recvQ_Worker.WorkerSupportsCancellation = true;
			recvQ_Worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(recvQ_Worker_RunWorkerCompleted);
		}

		/// <summary>
		/// A BackgroundWorker that is still busy refuses a second RunWorkerAsync. A new worker with
		/// the same handlers lets Start run again right away.
		/// </summary>
		public void Renew()
		{
			Stop();
			recvQ_Worker.CancelAsync();
			recvQ_Worker.DoWork -= new System.ComponentModel.DoWorkEventHandler(recvQ_Worker_DoWork);
			recvQ_Worker.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(recvQ_Worker_RunWorkerCompleted);

			recvQ.Renew();
			recvQ_Worker = new System.ComponentModel.BackgroundWorker();
			recvQ_Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(recvQ_Worker_DoWork);
			recvQ_Worker.WorkerSupportsCancellation = true;
			recvQ_Worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(recvQ_Worker_RunWorkerCompleted);
		}

		private void recvQ_Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			Console.WriteLine(recvQ.ToString() + " THREAD END");
			if (e != null)
			{
				if (e.Error != null)
				{
					Console.WriteLine("E" + e.Error.StackTrace);
				}

				Console.WriteLine("C" + e.Cancelled);
			}
		}

		public string Address
		{
			get
			{
				return addr;
			}
		}


        /// <summary>
        /// With fast true, the message goes to the head of the queue and is handled before older
        /// ones.
        /// </summary>
        public void PushMsg(Msg msg, bool fast)
        {
            recvQ.Push(msg, fast);
        }

        public Msg PopMsg()
        {
            return recvQ.Pop();
        }

        /// <summary>
        /// EnableAsync has to come first. Otherwise a queue aborted by an earlier Stop returns null
        /// at once instead of blocking.
        /// </summary>
        public virtual void Start()
        {
			recvQ.EnableAsync();
			recvQ_Worker.RunWorkerAsync();
		}
        /// <summary>
        /// CancelAsync only sets a flag. AbortAsync wakes a worker blocked in Pop so it can see
        /// that flag and leave its loop.
        /// </summary>
        public virtual void Stop()
        {
			recvQ_Worker.CancelAsync();
			recvQ.AbortAsync();
			recvQ.Clear();
		}

        /// <summary>
        /// Stamps this node's address as source, and the destination, before handing the message to
        /// the controller. When the node is disabled or has no controller it returns false and
        /// leaves the message untouched.
        /// </summary>
        public bool PostMsg(Msg msg, string destination)
        {
            if (Enabled && mctrl != null)
            {
                msg.SourceAddr = Address;
                msg.DestinationAddr = destination;
                return mctrl.PostMsg(msg, destination);
            }
            return false;
        }
        public bool PostMsgFast(Msg msg, string destination)
        {
            if (Enabled && mctrl != null)
            {
                msg.SourceAddr = Address;
                msg.DestinationAddr = destination;
                return mctrl.PostMsgFast(msg, destination);
            }
            return false;
        }

        public abstract void OnRecvMsg(Msg msg);

		private void recvQ_Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
			MsgNodeReadyEvent.Set();
			System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
			while (!worker.CancellationPending)
			{
				Msg item = PopMsg();
				// After an abort Pop returns null, so this second check keeps that null from
				// reaching OnRecvMsg.
				if (!worker.CancellationPending)
				{
					RecvMsg(item);
				}
			}
		}

        /// <summary>
        /// Messages popped while Enabled is false are discarded, not requeued.
        /// </summary>
        void RecvMsg(Msg msg)
        {
            if (Enabled)
            {
                OnRecvMsg(msg);
            }
        }
    }
}
