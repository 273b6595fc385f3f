using System.Threading;
using NUnit.Framework;
using ZenreRia.PresentationLayer.DataProviding.Threading;

namespace Tests.PresentationLayer
{
    public class ThreadManagerTests
    {
        [Test]
        public void TaskStoppedFromItsOwnThreadLetsTheQueuedAndLaterTasksRunOnce()
        {
            int ran = 0;
            ThreadManager.Instance.InvokeModel(null, new ThreadStart(() =>
            {
                // Queued behind the running task, then started by its stop (as a cancelled file dialog does).
                ThreadManager.Instance.InvokeModel(null, new ThreadStart(() => { Interlocked.Increment(ref ran); Thread.Sleep(300); }));
                ThreadManager.Instance.AbortCurrentTask();
            }));

            Assert.That(() => ran, Is.EqualTo(1).After(5000, 50));
            Assert.That(() => ThreadManager.Instance.ExecutingTask, Is.False.After(5000, 50));
            Assert.AreEqual(1, ran);

            ThreadManager.Instance.InvokeModel(null, new ThreadStart(() => Interlocked.Increment(ref ran)));
            Assert.That(() => ran, Is.EqualTo(2).After(5000, 50));
        }
    }
}
