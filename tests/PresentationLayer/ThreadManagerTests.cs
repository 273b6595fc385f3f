/*
 * Checks that tasks posted through the shared ThreadManager.Instance run exactly once when a task
 * stops itself with another queued, or when a task is added as the last one finishes. It also
 * checks that a Task skips its body when its owning command is aborted first, and that a stopped
 * Task no longer takes console output. ThreadManager.Instance is one instance for all tests, so
 * the first two tests wait for ExecutingTask to turn false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using NUnit.Framework;
using ZenreRia.PresentationLayer.Commands;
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
            // Checked again once ExecutingTask is false, so a second start of the queued task
            // would show here as 2.
            Assert.AreEqual(1, ran);

            // A task posted after the stop must still run, so the manager is not left stuck.
            ThreadManager.Instance.InvokeModel(null, new ThreadStart(() => Interlocked.Increment(ref ran)));
            Assert.That(() => ran, Is.EqualTo(2).After(5000, 50));
        }

        [Test]
        public void TaskAddedWhileTheOnlyTaskIsFinishingRunsOnce()
        {
            int ran = 0, finishing = 0;
            var finished = new ManualResetEvent(false);
            var added = new ManualResetEvent(false);
            // Raised on the worker thread when the finishing task has left the queue; the test adds the next task meanwhile.
            PropertyChangedEventHandler onChanged = (sender, e) =>
            {
                // Interlocked.Exchange lets only the first notification with ExecutingTask false
                // hold the worker; later ones pass straight through.
                if (!ThreadManager.Instance.ExecutingTask && Interlocked.Exchange(ref finishing, 1) == 0)
                {
                    finished.Set();
                    // Holds the worker for up to one second, so the test's InvokeModel lands while
                    // the finishing task is being wound up.
                    added.WaitOne(1000);
                }
            };
            ThreadManager.Instance.PropertyChanged += onChanged;
            try
            {
                ThreadManager.Instance.InvokeModel(null, new ThreadStart(() => { }));
                Assert.IsTrue(finished.WaitOne(5000));
                ThreadManager.Instance.InvokeModel(null, new ThreadStart(() => { Interlocked.Increment(ref ran); Thread.Sleep(300); }));
                added.Set();

                Assert.That(() => ThreadManager.Instance.ExecutingTask, Is.False.After(5000, 50));
                // Waits past the 300 ms body, so a second run of the task would have had time to
                // raise ran to 2.
                Thread.Sleep(500);
                Assert.AreEqual(1, ran);
            }
            finally
            {
                ThreadManager.Instance.PropertyChanged -= onChanged;
            }
        }

        [Test]
        public void TaskOfACommandCancelledBeforeItsThreadRunsSkipsItsBody()
        {
            int ran = 0;
            var owner = new Command();
            var task = new Task(owner, new ThreadStart(() => Interlocked.Increment(ref ran)));
            // The owner is aborted before Start, so the body is expected never to run.
            owner.Abort();

            task.Start();
            task.Wait();

            Assert.AreEqual(0, ran);
        }

        [Test]
        public void StoppedTaskGivesTheConsoleBack()
        {
            var output = new StringWriter();
            var started = new ManualResetEvent(false);
            // The writer is handed to the task, and the body blocks forever, so only Stop can end
            // it.
            var task = new Task(null, new ThreadStart(() => { started.Set(); Thread.Sleep(Timeout.Infinite); }), output);
            task.Start();
            Assert.IsTrue(started.WaitOne(5000));

            task.Stop();
            task.Wait();
            // Written after the stop; finding it in output would mean Console.Out still pointed at
            // the task's writer.
            Console.Out.Write("after the task");

            StringAssert.DoesNotContain("after the task", output.ToString());
        }

        private sealed class Command : ModelCommandBase
        {
            protected override void Execute()
            {
            }
        }
    }
}
