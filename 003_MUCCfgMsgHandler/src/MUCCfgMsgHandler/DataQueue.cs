/*
 * Turns send requests into jobs handled one at a time on a background worker. The public Send…
 * methods wrap a buffer, its length and a delay in a BufferObject and push it onto recvQ under
 * lockObj. The worker started by the constructor pops jobs, sleeps for each job's delay and hands
 * DefaultData jobs to OnSendData and PushData jobs to OnPushData, which derived classes supply.
 * Because a single worker drains the queue, those two methods are never called twice at once from
 * here, and jobs reach them in the order the queue returns them.
 */
using CommonData;
using System.ComponentModel;

namespace MUCCfgMsgHandler
{
    public abstract class DataQueue : System.IDisposable
    {
        /// <summary>
        /// Holds jobs between the Send… callers and the worker; it is the only queue the worker
        /// reads.
        /// </summary>
        private SyncQueue<BufferObject> recvQ = new SyncQueue<BufferObject>("BufferObject");
        private BackgroundWorker recvQ_Worker = new BackgroundWorker();

        private object lockObj = new object();

        public DataQueue(string name)
        {
            recvQ.SetName(name);

            recvQ_Worker.DoWork += new DoWorkEventHandler(recvQ_Worker_DoWork);
            recvQ_Worker.WorkerSupportsCancellation = true;
            recvQ_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(recvQ_Worker_RunWorkerCompleted);
            // The worker starts here, before any derived constructor body runs, so a job pushed
            // that early can call the abstract methods on a partly built object.
            recvQ_Worker.RunWorkerAsync();
        }

        public virtual void Dispose()
        {
        }

        void recvQ_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        public void PushSendJob(BufferObject bo, bool fast)
        {
            recvQ.Push(bo, fast);
        }

        public BufferObject PopSendJob()
        {
            return recvQ.Pop();
        }

        /// <summary>
        /// Loops without an exit: each pass takes one job and runs it to completion, including its
        /// delay, before taking the next.
        /// </summary>
        void recvQ_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                BufferObject bo = PopSendJob();
                // A job that throws must not end the worker, or every later job stays unsent.
                try
                {
                    RecvSendJob(bo);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Null jobs are skipped. The delay is slept before sending, so it spaces a job from the
        /// one before it: three buffers pushed with delay 100 go out about 100 ms apart, and the
        /// first also waits 100 ms.
        /// </summary>
        private void RecvSendJob(BufferObject bo)
        {
            if (bo != null)
            {
                if (bo.delay > 0)
                {
                    System.Threading.Thread.Sleep(bo.delay);
                }

                // Any other object type is dropped without a call.
                switch (bo.objectType)
                {
                    case eObjectType.DefaultData:
                        OnSendData(bo.DataBuffer, bo.len);
                        break;
                    case eObjectType.PushData:
                        OnPushData(bo.DataBuffer, bo.len, bo.channelNumber, bo.sourceID,
                    bo.status, bo.blockNumber, bo.pathToFileToSend);
                        break;
                    default:
                        break;

                }
            }
        }

        public abstract void OnSendData(byte[] DataBuffer, int len);

        public abstract void OnPushData(byte[] DataBuffer, int len, string channelNumber, string sourceID,
            string status, string blockNumber, string pathToFileToSend);

        /// <summary>
        /// Each element must be a byte[], since the foreach casts to it; every buffer is sent
        /// whole, with the same delay.
        /// </summary>
        public void SendDataByInterMsgDelay(System.Collections.ArrayList DataBuffers, int delay)
        {
            if (DataBuffers != null)
            {
                // Holding the lock keeps this list's jobs together in the queue relative to the
                // other Send… methods of this object.
                lock (lockObj)
                {
                    BufferObject bo;

                    foreach (byte[] DataBuffer in DataBuffers)
                    {
                        bo = new BufferObject(eObjectType.DefaultData);
                        bo.DataBuffer = DataBuffer;
                        bo.len = DataBuffer.Length;
                        bo.delay = delay;
                        PushSendJob(bo, false);
                    }
                }
            }
        }
        /// <summary>
        /// len is passed on as given, so it may be smaller than the buffer to send only its start.
        /// </summary>
        public void SendDataByInterMsgDelay(byte[] DataBuffer, int len, int delay)
        {
            if (DataBuffer != null)
            {
                lock (lockObj)
                {
                    BufferObject bo;

                    bo = new BufferObject(eObjectType.DefaultData);
                    bo.DataBuffer = DataBuffer;
                    bo.len = len;
                    bo.delay = delay;
                    PushSendJob(bo, false);
                }
            }
        }
        /// <summary>
        /// Same as the single-buffer form, but tagged PushData so the worker routes it to
        /// OnPushData with the extra strings.
        /// </summary>
        public void SendPushDataByInterMsgDelay(byte[] DataBuffer, int len, string channelNumber, string sourceID,
            string status, string blockNumber, string pathToFileToSend, int delay)
        {
            if (DataBuffer != null)
            {
                lock (lockObj)
                {
                    BufferObject bo;
                    bo = new BufferObject(eObjectType.PushData);
                    bo.DataBuffer = DataBuffer;
                    bo.len = len;
                    bo.channelNumber = channelNumber;
                    bo.sourceID = sourceID;
                    bo.status = status;
                    bo.blockNumber = blockNumber;
                    bo.pathToFileToSend = pathToFileToSend;
                    bo.delay = delay;
                    PushSendJob(bo, false);
                }
            }
        }
    }
}
