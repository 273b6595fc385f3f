/*
 * A lock-protected linked list used as a blocking queue. Push adds at either end and sets a
 * ManualResetEvent; Pop waits on that event and removes from the head. AbortAsync sets a flag and
 * the event, so every blocked Pop returns default(T). EnableAsync or Renew must clear the flag
 * before Pop blocks again.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace CommonData
{
    public class SyncQueue<T>
    {
		/// <summary>
		/// While true, Pop neither waits nor hands out items.
		/// </summary>
		private bool asyncAborted = false;
		private System.Threading.ManualResetEvent Evt = new System.Threading.ManualResetEvent(false);
        private LinkedList<T> q = new LinkedList<T>();
        private object thisLock = new object();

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

		public void Renew()
		{
			lock (thisLock)
			{
				asyncAborted = false;
			}
			Clear();
		}


		/// <summary>
		/// synchronysed access for count of entries
		/// </summary>
		/// <returns></returns>
		public int Count()
        {
            int itemCount = 0;
            lock (thisLock)
            {
                itemCount = q.Count;
            }
            return itemCount;
        }

        /// <summary>
        /// syncronised clear queue
        /// </summary>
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
		public override string ToString()
		{
			return ("QueueName=" + name + ", ItemCount=" + q.Count);
		}
        public void Push(T item, bool fast)
        {
            lock (thisLock)
            {
                // Beyond 40000 items the queue only logs its state; nothing is rejected.
                if (q.Count > 40000)
                {
                    System.Console.WriteLine("SyncQueue.push " + this.ToString());
                }

                // Fast items go to the head, so several fast pushes come out newest first.
                if (fast)
                    q.AddFirst(item);
                else
                    q.AddLast(item);

				// Signaln IN CRITICAL!
                Evt.Set();
            }
        }
        public T Pop()
        {
            // The event is reset only if the queue is still empty under the lock, so an item
            // pushed in between is not missed.
            if (Count() == 0)
            {
				lock (thisLock)
				{
					if (!asyncAborted && q.Count == 0)
					{
						Evt.Reset();
					}
				}
			}


			while (true)
			{
				if (!asyncAborted)
				{
					Evt.WaitOne();
				}

				lock (thisLock)
				{
					// The abort is checked before the items, so queued items stay in the list but
					// are not returned.
					if (asyncAborted == true)
					{
						break;
					}
					if (q.First != null)
					{
						T item = q.First.Value;
						q.RemoveFirst();
						return item;
					}
					// Another consumer took the item after the wake-up, so reset and wait again.
					Evt.Reset();
				}
			}

            return default(T);
            

        }
    }
}
