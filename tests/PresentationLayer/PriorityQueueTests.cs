/*
 * Checks the order in which PriorityQueue serves items: High before Normal before Low, a Low item
 * moved to Normal by ChangePriority, and Peek throwing InvalidOperationException on an empty
 * queue.
 */
using System;
using NUnit.Framework;
using ZenreRia.PresentationLayer.DataProviding.Threading;

namespace Tests.PresentationLayer
{
    public class PriorityQueueTests
    {
        [Test]
        public void ServesHighThenNormalThenLowEachInArrivalOrder()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue("listening", Priority.Low);
            queue.Enqueue("first");
            queue.Enqueue("urgent", Priority.High);
            queue.Enqueue("second", Priority.Normal);
            queue.Enqueue("promoted", Priority.Low);
            queue.ChangePriority("promoted", Priority.Normal);

            Assert.AreEqual("urgent", queue.Peek());
            // The promoted item is expected ahead of first and second, though it was enqueued
            // after both.
            foreach (var expected in new[] { "urgent", "promoted", "first", "second", "listening" })
            {
                Assert.AreEqual(expected, queue.Dequeue());
            }
            Assert.IsTrue(queue.IsEmpty());
            Assert.Throws<InvalidOperationException>(() => queue.Peek());
        }
    }
}
