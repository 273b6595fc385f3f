/*
 * Routes Msg objects to registered MsgNode instances by address string, either at once or after a
 * delay. Nodes register under their Address and get a back reference in mctrl. PostMsg looks up
 * the destination and calls the node's PushMsg while it holds the dictionary lock, so register and
 * deregister calls wait for any post in progress. Delayed posts go into a nested FIFO queue served
 * by a single one-shot timer, whose handler later sends each message through the normal non-fast
 * PostMsg.
 */
using System;

using System.Collections.Generic;

namespace CommonData 
{
    public class MsgController
    {
        public AsynchDelayedMessenger asynchDelayedMessenger;
        /// <summary>
        /// Keyed by MsgNode.Address; every access, including the PushMsg call, happens inside lock
        /// (MsgNodes).
        /// </summary>
        private Dictionary<string, MsgNode> MsgNodes = new Dictionary<string, MsgNode>();

        public MsgController()
        {
            asynchDelayedMessenger = new AsynchDelayedMessenger(this);
        }

        /// <summary>
        /// Returns true unless it throws; a node with an Address already in use replaces the
        /// earlier one, which keeps its own mctrl reference.
        /// </summary>
        public bool RegisterMsgNode(MsgNode node)
        {
            bool result = false;
            lock (MsgNodes)
            {
                MsgNodes[node.Address] = node;
                node.mctrl = this;
                result = true;
            }

            return result;
        }

        public void DeregisterMsgNode(MsgNode node) 
        {
            lock (MsgNodes)
            {
                // Removal goes by address alone, so whatever node holds that address is removed,
                // while mctrl is cleared only on the node passed in.
                MsgNodes.Remove(node.Address);
                node.mctrl = null;
            }
        }


        /// <summary>
        /// Returns false when destination is null or not registered, and then leaves msg untouched;
        /// on success it overwrites DestinationAddr before PushMsg.
        /// </summary>
        private bool PostMsg(Msg msg, string destination, bool fast) 
        {
            MsgNode node;
            bool response = false;

            lock (MsgNodes)
            {
                if (destination != null && MsgNodes.TryGetValue(destination, out node))
                {
                    msg.DestinationAddr = destination;
                    node.PushMsg(msg, fast);
                    response = true;
                }
            }

            return response;
        }

        public bool PostMsg(Msg msg, string destination)
        {
            return PostMsg(msg, destination, false);
        }

        public bool PostMsgFast(Msg msg, string destination)
        {
            return PostMsg(msg, destination, true);
        }

        /// <summary>
        /// The address is only looked up when the timer delivers the message, so the caller learns
        /// nothing here about whether it exists; exceptions are swallowed.
        /// </summary>
        public void PostMsg(Msg msg, string destination, int delay) 
        {
            try 
            {
                if (asynchDelayedMessenger != null)
                {
                    msg.DestinationAddr = destination;
                    asynchDelayedMessenger.AddMessage(msg, delay);
                }
            } 
            catch {}
        }

        /// <summary>
        /// Each delay starts only when its message reaches the head of the queue, so delays add up:
        /// A with 500 ms and B with 200 ms queued together arrive near 500 ms and 700 ms.
        /// </summary>
        public class AsynchDelayedMessenger
        {
            private System.Timers.Timer timer;
            private System.Collections.Queue msgQueue;

            private MsgController msgCtrl;

            private int TimerValue = 1000; //default one second

            private object LockObjQueue = new object();
            private object LockObjTimer = new object();


            public AsynchDelayedMessenger(MsgController msgCtrl)
            {
                this.msgCtrl = msgCtrl;
                msgQueue = new System.Collections.Queue();
                timer = new System.Timers.Timer();
                // One-shot timer: Elapsed runs once on a thread-pool thread for each enableTimer
                // call, and the handler decides whether to start it again.
                timer.AutoReset = false;
                timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerHandler);
            }

            ~AsynchDelayedMessenger()
            {
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(this.OnTimerHandler);
            }

            public void AddMessage(Msg msg, int delay)
            {
                // Zero or negative delays become 1 ms.
                if (delay <= 0) delay = 1;//minimum one millisecond delay
                msg.SendDelay = delay;
                enqueueMessage(msg);
            }

            private void enqueueMessage(Msg msg)
            {
                lock (LockObjQueue)
                {
                    msgQueue.Enqueue(msg);
                    // The timer starts only on the change from an empty queue to one message;
                    // later messages are scheduled by the handler, which is what makes the delays
                    // sequential.
                    if (msgQueue.Count == 1)
                    {//if it is only one message, I have to enble the timer.
                        enableTimer(msg.SendDelay);
                    }
                }
            }

            private Msg dequeueMessage()
            {
                Msg msg = null;
                lock (LockObjQueue)
                {
                    if (msgQueue.Count > 0)
                    {
                        msg = (Msg)msgQueue.Dequeue();
                    }
                }
                return msg;
            }

            private Msg peekMessage()
            {
                Msg msg = null;
                lock (LockObjQueue)
                {
                    if (msgQueue.Count > 0)
                    {
                        msg = (Msg)msgQueue.Peek();
                    }
                }
                return msg;
            }

            private void enableTimer(int timerValue)
            {
                lock (LockObjTimer)
                {
                    timer.Enabled = false;
                    TimerValue = timerValue;
                    timer.Interval = TimerValue;
                    timer.Enabled = true;
                }
            }

            private void disableTimer()
            {
                lock (LockObjTimer)
                {
                    timer.Enabled = false;
                }
            }

            private void resetTimer()
            {
                lock (LockObjTimer)
                {
                    timer.Enabled = false;
                    timer.Interval = TimerValue;
                    timer.Enabled = true;
                }
            }

            /// <summary>
            /// Posts the head message through the non-fast path; if its destination is not
            /// registered by then, PostMsg returns false and the message is dropped. Scheduling of
            /// the next message sits outside the try, so a failed delivery does not stop the queue
            /// from draining.
            /// </summary>
            private void OnTimerHandler(Object sender, System.Timers.ElapsedEventArgs e)
            {
                Msg msg;
                try
                {
                    disableTimer();
                    msg = dequeueMessage();
                    if (msg != null && msgCtrl != null)
                    {
                        msgCtrl.PostMsg(msg, msg.DestinationAddr);
                    }
                }
                catch { }


                Msg nextmsg = peekMessage();
                if (nextmsg != null)
                {
                    // Falls back to 10 ms if a message reaches the head with a non-positive
                    // SendDelay.
                    if (nextmsg.SendDelay <= 0) nextmsg.SendDelay = 10;
                    enableTimer(nextmsg.SendDelay);
                }

            }
        }
    }
}
