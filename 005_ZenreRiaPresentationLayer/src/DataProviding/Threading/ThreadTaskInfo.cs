/*
 * Defines the queue priorities and Task, one unit of model work run on a thread of its own. A Task
 * wraps a plain or parameterized delegate, an optional output writer and an optional UI delegate
 * that runs after the body. TaskQueue starts it, and its Finished event tells the queue to start
 * the next task. Owner cancellation is checked when the task is created and again when its thread
 * starts.
 */
using System;
using System.IO;
using System.Threading;
using ZenreRia.PresentationLayer.Commands;

namespace ZenreRia.PresentationLayer.DataProviding.Threading
{
    /// <summary>
    /// ThreadManager queues model work at Normal and the listening task at Low.
    /// </summary>
    public enum Priority
    {
        Low = 0,
        Normal = 2,
        High = 4,
    }

    public class Task
    {
        private readonly object _parameter;
        private readonly TextWriter _outputWriter;
        private readonly Delegate _finishUiDelegate;
        private readonly object[] _delegateArgs;
        /// <summary>
        /// Selects which delegate TaskMethod calls: the parameterized one with _parameter, or the
        /// plain one.
        /// </summary>
        private readonly bool _hasParameter;
        private readonly bool _ownerCanceledAtCreation;

        private ThreadStart _threadStart;
        private ParameterizedThreadStart _threadStartParam;
        
        private Thread _thread;
        /// <summary>
        /// Set by Stop, or at run time when the owner is cancelled; if it is already set when the
        /// body would run, the body is skipped.
        /// </summary>
        private bool _finished;

        public Task(IModelCommand owner, ThreadStart start, Delegate finishDelegate, TextWriter outputWriter = null, bool isListening = false,
            params object[] delegateArgs)
        {
            _threadStart = start;
            _finishUiDelegate = finishDelegate;
            _outputWriter = outputWriter;
            _hasParameter = false;
            IsListening = isListening;
            _delegateArgs = delegateArgs;
            Owner = owner;
            // Records whether the owner was already cancelled at creation; TaskMethod then skips
            // the finish delegate.
            _ownerCanceledAtCreation = IsOwnerCanceled(owner);
        }

        public Task(IModelCommand owner, ThreadStart start, TextWriter outputWriter = null, bool isListening = false)
        {
            _threadStart = start;
            _outputWriter = outputWriter;
            _hasParameter = false;
            IsListening = isListening;
            Owner = owner;
            _ownerCanceledAtCreation = IsOwnerCanceled(owner);
        }

        public Task(IModelCommand owner, ParameterizedThreadStart start, object parameter, TextWriter outputWriter = null, bool isListening = false)
        {
            _threadStartParam = start;
            _parameter = parameter;
            _outputWriter = outputWriter;
            _hasParameter = true;
            IsListening = isListening;
            Owner = owner;
            _ownerCanceledAtCreation = IsOwnerCanceled(owner);
        }
		
		public Task(IModelCommand owner, ParameterizedThreadStart start, object parameter, Delegate finishDelegate, TextWriter outputWriter = null,
            bool isListening = false, params object[] delegateArgs)
        {
            _threadStartParam = start;
            _parameter = parameter;
            _finishUiDelegate = finishDelegate;
            _outputWriter = outputWriter;
            _hasParameter = true;
            IsListening = isListening;
            _delegateArgs = delegateArgs;
            Owner = owner;
            _ownerCanceledAtCreation = IsOwnerCanceled(owner);
        }

        public event EventHandler Finished;

        public bool IsListening { get; private set; }
        public IModelCommand Owner { get; private set; }

        /// <summary>
        /// Each call creates and starts a new thread; TaskQueue calls it once per task.
        /// </summary>
        public void Start()
        {
            _thread = new Thread(TaskMethod);
            _thread.Start();
        }
        
        public void Stop()
        {
            // Set first, so a task stopped before Start skips its body if it is started later.
            _finished = true;

            // A task stopped from its own thread is not aborted: it ends when its method returns.
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Abort();
        }

        public void Wait()
        {
            // Polls with 1 ms joins until the thread ends; returns at once if Start was never
            // called.
            while (_thread != null && _thread.IsAlive)
                _thread.Join(1);
        }

        /// <summary>
        /// A single join that returns when the thread ends or when waitTimeMs has elapsed.
        /// </summary>
        public void Wait(int waitTimeMs)
        {
            if (_thread != null)
                _thread.Join(waitTimeMs);
        }

        public override string ToString()
        {
            return _threadStart != null ? _threadStart.Method.Name : _threadStartParam.Method.Name;
        }

        private static bool IsOwnerCanceled(IModelCommand owner)
        {
            // Only ModelCommandBase owners can be cancelled; a null owner or any other
            // IModelCommand counts as not cancelled.
            var command = owner as ModelCommandBase;
            return command != null && command.IsCanceled;
        }

        private void TaskMethod()
        {
            if (_outputWriter != ModelConsole.Error)
                ModelConsole.Out = _outputWriter;

            // Skips the body for tasks whose owner is cancelled by now.
            if (Owner != null && IsOwnerCanceled(Owner))
                _finished = true;

            try
            {
                if (!_finished)
                {
                    if (_hasParameter)
                        _threadStartParam(_parameter);
                    else
                        _threadStart();
                }
                _finished = true;
            }
            finally
            {
                // Closed only when it was redirected above, mirroring that condition, also when
                // Stop aborts the thread.
                if (_outputWriter != ModelConsole.Error)
                    ModelConsole.Close();
            }

            // The UI delegate runs synchronously before Finished, so the queue starts the next
            // task only after the delegate returns. A body that throws, or an abort from Stop,
            // never reaches this point, so neither the delegate nor Finished runs.
            if (_finishUiDelegate != null && (Owner == null || !_ownerCanceledAtCreation && !IsOwnerCanceled(Owner)))
                ThreadManager.Instance.InvokeView(_finishUiDelegate, _delegateArgs);

            if (Finished != null)
                Finished(this, EventArgs.Empty);
        }
    }
}
