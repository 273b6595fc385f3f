/*
 * Runs a dedicated thread that passes queued objects in FIFO order to the delOnRegisterWorkerbody
 * event handlers. Add enqueues under a lock and signals an AutoResetEvent; the thread drains the
 * queue, then waits for the next signal. Stop sets a flag and keeps signalling until the thread
 * ends or about ten seconds pass.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace CommonData
{
    public class QueuedBackgroundWorker
    {
        Queue msgQueue;
        Thread thread;
        protected bool _StopThread;
        AutoResetEvent autoEventRes;

        public delegate void OnRegisterWorkerbody(object parameter);
        public event OnRegisterWorkerbody delOnRegisterWorkerbody;

		private Object LockObjQueue = new Object();


		public QueuedBackgroundWorker()
        {
            msgQueue = new Queue();
            autoEventRes = new AutoResetEvent(false);
        }

        /// <summary>
        /// The finalizer attempts the same stop; Stop swallows any error of its own.
        /// </summary>
        ~QueuedBackgroundWorker()
        {
            Stop();
        }

        public void Start()
        {
            _StopThread = false;
           ParameterizedThreadStart ts = new ParameterizedThreadStart(thread_work);
            thread = new Thread(ts);
            thread.Start();
        }

        public void Stop()
        {
            try
            {
                int timeOut = 100;
                // Up to 100 rounds of 100 ms. Each Set wakes the thread from WaitOne so it rereads
                // the flag. Before Start the thread field is null, and that exception is
                // swallowed.
                while (timeOut-- > 0 && thread.IsAlive)
                {
                    _StopThread = true;
                    Thread.Sleep(100);
                    autoEventRes.Set();
                }

            }
            catch { };

        }

        public void Add(object data)
        {
            Enqueue(data);
        }


        private void Enqueue(object data)
        {
            lock (LockObjQueue)
            {
                msgQueue.Enqueue(data);
                // Only the change from empty signals. Items added during a drain are picked up by
                // the same inner loop.
                if (msgQueue.Count == 1)
                    autoEventRes.Set();
            }
        }

        private object Dequeue()
        {
            object message=null;
            lock (LockObjQueue)
            {
                if (msgQueue.Count > 0)
                    message= msgQueue.Dequeue();
            }
            return message;
        }
        private object PeekMessage()
        {
            object message = null;
            lock (LockObjQueue)
            {
                if (msgQueue.Count > 0)
                    message = msgQueue.Peek();
            }
            return message;
        }

        private void thread_work(object sender)
        {
            while (!_StopThread)
            {
                try 
                {
                    object message;
                    // Dequeue returns null for an empty queue, so a null item passed to Add also
                    // ends the drain.
                    while ((message = Dequeue()) != null)
                    {
                        if (this.delOnRegisterWorkerbody != null)
                            this.delOnRegisterWorkerbody(message);
                    }
                    // An exception from a handler is swallowed. The outer loop then drains again
                    // without waiting.
                    autoEventRes.WaitOne();
                } 
                catch { };
            }

        }


    }

}
