/*
 * Tests message delivery between MsgNode instances registered at one MsgController, and the pop
 * order and abort of SyncQueue. A test node records the last message and signals an event, so the
 * test thread can wait for delivery with a timeout instead of polling.
 */
using System.Threading;
using NUnit.Framework;
using CommonData;

namespace Tests.CommonData
{
    public class MessagingTests
    {
        private class Node : MsgNode
        {
            public Msg Received;
            /// <summary>
            /// Auto-reset, so a single Set lets exactly one WaitOne through.
            /// </summary>
            public readonly AutoResetEvent Arrived = new AutoResetEvent(false);

            public Node(string address) : base(address) { }

            public override void OnRecvMsg(Msg msg)
            {
                Received = msg;
                Arrived.Set();
            }
        }

        [Test]
        public void PostedMsgReachesRegisteredNode()
        {
            MsgController controller = new MsgController();
            Node sender = new Node("sender"), receiver = new Node("receiver");
            controller.RegisterMsgNode(sender);
            controller.RegisterMsgNode(receiver);
            // Only the receiver is started; the sender posts without being started.
            receiver.Start();
            try
            {
                Msg msg = new Msg(eCommandID.Ntf_ReceivedData, "payload");
                // Posting returns true when the address is registered; an unknown address gives
                // false below.
                Assert.IsTrue(sender.PostMsg(msg, "receiver"));
                Assert.IsTrue(receiver.Arrived.WaitOne(5000));
                // The same object arrives, not a copy, with SourceAddr filled in from the sending
                // node.
                Assert.AreSame(msg, receiver.Received);
                Assert.AreEqual("sender", receiver.Received.SourceAddr);

                Assert.IsFalse(sender.PostMsg(new Msg(), "nobody"));
            }
            finally
            {
                // Stopping in finally shuts the receiver down even when an assertion fails.
                receiver.Stop();
            }
        }

        [Test]
        public void SyncQueuePopsFastItemsFirstAndStopsWhenAborted()
        {
            SyncQueue<string> queue = new SyncQueue<string>("test");
            queue.Push("a", false);
            queue.Push("b", false);
            // An item pushed with true goes ahead of earlier items pushed with false; those keep
            // their first-in, first-out order.
            queue.Push("first", true);

            Assert.AreEqual("first", queue.Pop());
            Assert.AreEqual("a", queue.Pop());
            Assert.AreEqual("b", queue.Pop());
            // After AbortAsync, Pop on the empty queue returns null instead of waiting.
            queue.AbortAsync();
            Assert.IsNull(queue.Pop());
        }
    }
}
