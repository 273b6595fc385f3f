/*
 * Runs model work one task at a time on background threads and marshals view calls onto the UI
 * thread. TaskQueue keeps pending tasks in a PriorityQueue and starts a task at once only if the
 * queue was empty. After that, each task's Finished handler starts the next one at the head of the
 * queue, so threads run back to back. ThreadManager is the one shared entry point: it wraps
 * command delegates in tasks, feeds them to its queue and reports each change of the running task
 * as ExecutingTask. View calls do nothing until SetUiThreadDispatcher has been called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using ZenreRia.PresentationLayer.Commands;

namespace ZenreRia.PresentationLayer.DataProviding.Threading
{
    #region PriorityModelThread.cs

    /// <summary>
    /// Every public method and the Finished handler are synchronized on the instance, so queue
    /// changes and task starts never interleave.
    /// </summary>
    internal sealed class TaskQueue : INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// A task stays here while it runs. It is removed when it finishes, or when AbortTasksOf or
        /// StopCurrentTask aborts it.
        /// </summary>
        private readonly PriorityQueue<Task> _queue = new PriorityQueue<Task>();
        /// <summary>
        /// Holds at most one listening task; it is cleared when that task finishes, so another can
        /// then be added.
        /// </summary>
        private Task _listeningTask;
        /// <summary>
        /// Once StopAll sets this, AddTask, ChangePriority and AddListeningTask are ignored;
        /// AbortTasksOf and StopCurrentTask set it back to false when they return.
        /// </summary>
        private bool _stopped;
        private Task _currentTask;

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region properties

        /// <summary>
        /// Setting this raises PropertyChanged, possibly on a task's own thread, because
        /// OnTaskFinished clears it there.
        /// </summary>
        public Task CurrentTask
        {
            get { return _currentTask; }
            private set
            {
                _currentTask = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentTask"));
            }
        }

        #endregion

        #region methods

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTask(Task task, Priority priority)
        {
            if (_stopped)
                return;

            // Checked before Enqueue, so only a task added to an empty queue starts here. Any
            // other task waits for OnTaskFinished to start the queue head.
            var immediateStart = _queue.IsEmpty();

            _queue.Enqueue(task, priority);
            // Subscribed before StartTask, so even a task that ends at once advances the queue;
            // the synchronized handler waits until this call returns.
            task.Finished += OnTaskFinished;

            if (immediateStart)
                StartTask(task);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ChangePriority(Task task, Priority priority)
        {
            if (_stopped)
                return;

            _queue.ChangePriority(task, priority, false);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddListeningTask(Task listeningTask)
        {
            if (_stopped)
                return;

            // A second call is ignored while a listening task is queued or running.
            if (_listeningTask == null)
            {
                _listeningTask = listeningTask;
                AddTask(listeningTask, Priority.Low);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StopAll()
        {
            // Each queued task is stopped: the running one has its thread aborted, and one not yet
            // started is marked finished, so it would skip its body.
            _stopped = true;

            lock (_queue)
            {
                try
                {
                    // Finished handlers, which remove items, wait until this method returns, so every
                    // queued task is stopped.
                    foreach (var task in _queue)
                        task.Stop();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AbortTasksOf(IModelCommand owner)
		{
		    if (owner == null)
		        return;

			_stopped = true;

			// Lazy query; ToList below takes a snapshot, so Remove can change the queue during the
			// loop.
			var commandTasks = _queue.Where(task => task.Owner == owner);
            foreach (var commandTask in commandTasks.ToList())
			{
				// Only this owner's running task is stopped; a running task of another owner keeps
				// running, and then nothing new is started below.
				if (commandTask == CurrentTask)
				{
					CurrentTask.Stop();
					CurrentTask = null;
		        }
				_queue.Remove(commandTask);
			}

			_stopped = false;

			// Example: with A of this owner running and B of another owner queued, A is aborted
			// and removed, CurrentTask becomes null and B starts here.
			if (CurrentTask == null && !_queue.IsEmpty())
				StartTask(_queue.Peek());
        }

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void StopCurrentTask()
		{
			_stopped = true;

			if (CurrentTask != null)
			{
				// A stopped task no longer advances the queue: the next task is started here.
				CurrentTask.Finished -= OnTaskFinished;
				CurrentTask.Stop();
                _queue.Remove(CurrentTask);
				CurrentTask = null;
			}

			_stopped = false;

		    if (CurrentTask == null && !_queue.IsEmpty())
		        StartTask(_queue.Peek());
		}

        /// <summary>
        /// Called only from synchronized members; CurrentTask is set before the thread starts, so
        /// observers see the task before its body runs.
        /// </summary>
        private void StartTask(Task task)
        {
            CurrentTask = task;
            task.Start();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTaskFinished(object sender, EventArgs e)
        {
            // Runs on the finished task's thread, after any finish UI delegate has returned.
            _queue.Remove(sender as Task);
            CurrentTask = null;

            if (sender == _listeningTask)
            {
                lock (_listeningTask) { _listeningTask = null; }
            }

            if (!_queue.IsEmpty())
                StartTask(_queue.Peek());
        }

        #endregion
    }

    /// <summary>
    /// Thread manager.
    /// </summary>
    /// <remarks>
    /// Singleton.
    /// </remarks>
    public sealed class ThreadManager : INotifyPropertyChanged
    {
        #region singleton-related members

        private static readonly object _locker = new object();
        /// <summary>
        /// Used with volatile and the double check in Instance, so the manager is built once and
        /// other threads see it fully constructed.
        /// </summary>
        private static volatile ThreadManager _instance;

        private ThreadManager()
        {
            _queue = new TaskQueue();
            // Every queue property change is raised again as an ExecutingTask change.
            _queue.PropertyChanged += OnQueuePropertyChanged;
        }

        /// <summary>
        /// The only one instance of the ThreadManager.
        /// </summary>
        public static ThreadManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                            _instance = new ThreadManager();
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes the caller's sender and arguments on unchanged.
        /// </summary>
        public void OnThreadManagerPropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, arg);
        }

        #endregion

        #region fields

        private Dispatcher _uiThreadDispatcher;
        private readonly TaskQueue _queue;

        #endregion

        #region properties

        /// <summary>
        /// False while only the listening task runs, and true while any InvokeModel task is
        /// current.
        /// </summary>
        public bool ExecutingTask
        {
            get { return _queue.CurrentTask != null && !_queue.CurrentTask.IsListening; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Until this is called, the InvokeView overloads run nothing and return default values,
        /// and BeginInvokeView returns null.
        /// </summary>
        public void SetUiThreadDispatcher(Dispatcher uiThreadDispatcher)
        {
            _uiThreadDispatcher = uiThreadDispatcher;
        }

        /// <summary>
        /// Afterwards the queue refuses new work until AbortCurrentTask or a non-null AbortTasksOf
        /// resets its stop flag.
        /// </summary>
        public void AbortAll()
        {
            _queue.StopAll();
        }

		public void AbortTasksOf(IModelCommand owner)
		{
		    _queue.AbortTasksOf(owner);
		}

		public void AbortCurrentTask()
		{
			_queue.StopCurrentTask();
		}

        public void InvokeView(Delegate viewDelegate, params object[] args)
        {
            // Blocks until the delegate has run on the UI thread; locking this serializes callers
            // of all the InvokeView overloads.
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    _uiThreadDispatcher.Invoke(viewDelegate, DispatcherPriority.Normal, args);
            }
        }

        /// <summary>
        /// Neither waits nor locks; a null result means no dispatcher has been set.
        /// </summary>
        public DispatcherOperation BeginInvokeView(Delegate viewDelegate, params object[] args)
        {
            if (_uiThreadDispatcher != null)
                return _uiThreadDispatcher.BeginInvoke(viewDelegate, DispatcherPriority.Normal, args);

            return null;
        }

        /// <summary>
        /// Without a dispatcher, func never runs and the default of TResult (for example null or 0)
        /// is returned.
        /// </summary>
        public TResult InvokeView<TResult>(Func<TResult> func)
        {
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    return (TResult)_uiThreadDispatcher.Invoke(func);
            }
            return default(TResult);
        }

        public TResult InvokeView<T1, TResult>(Func<T1, TResult> func, T1 par1)
        {
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    return (TResult)_uiThreadDispatcher.Invoke(func, par1);
            }
            return default(TResult);
        }

        public TResult InvokeView<T1, T2, TResult>(Func<T1, T2, TResult> func, T1 par1, T2 par2)
        {
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    return (TResult)_uiThreadDispatcher.Invoke(func, par1, par2);
            }
            return default(TResult);
        }

        public TResult InvokeView<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> func, T1 par1, T2 par2, T3 par3)
        {
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    return (TResult)_uiThreadDispatcher.Invoke(func, par1, par2, par3);
            }
            return default(TResult);
        }

        public TResult InvokeView<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func, T1 par1, T2 par2, T3 par3, T4 par4)
        {
            lock (this)
            {
                if (_uiThreadDispatcher != null)
                    return (TResult)_uiThreadDispatcher.Invoke(func, par1, par2, par3, par4);
            }
            return default(TResult);
        }

        /// <summary>
        /// Every InvokeModel overload queues at Normal priority; while the task runs, the writer is
        /// assigned to ModelConsole.Out unless it is ModelConsole.Error.
        /// </summary>
        public void InvokeModel(IModelCommand owner, ThreadStart threadStart, TextWriter outputStream = null)
        {
            var task = new Task(owner, threadStart, outputStream);
            _queue.AddTask(task, Priority.Normal);
        }

        public void InvokeModel(IModelCommand owner, ParameterizedThreadStart threadStart, 
            object parameter, TextWriter outputStream = null)
        {
            var task = new Task(owner, threadStart, parameter, outputStream);
            _queue.AddTask(task, Priority.Normal);
        }

        /// <summary>
        /// After the body, the finish delegate runs on the UI thread with args, unless the owner is
        /// cancelled.
        /// </summary>
        public void InvokeModel(IModelCommand owner, ThreadStart threadStart, Delegate finishUiDelegate, 
            TextWriter outputStream = null, params object[] args)
        {
            var task = new Task(owner, threadStart, finishUiDelegate, outputStream, false, args);
            _queue.AddTask(task, Priority.Normal);
        }

        public void InvokeModel(IModelCommand owner, ParameterizedThreadStart threadStart, object parameter, 
            Delegate finishUiDelegate, TextWriter outputStream = null, params object[] args)
        {
            var task = new Task(owner, threadStart, parameter, finishUiDelegate, outputStream, false, args);
            _queue.AddTask(task, Priority.Normal);
        }

        /// <summary>
        /// The listening task has no owner, so cancellation never skips it; the queue holds at most
        /// one, at Low priority.
        /// </summary>
        public void InvokeListening(ThreadStart threadStart)
        {
            var task = new Task(null, threadStart, isListening: true);
            _queue.AddListeningTask(task);
        }

        public void ChangePriority(IModelCommand owner, ThreadStart threadStart, Priority newPriority)
        {
            // Passes a new Task built from owner and delegate, with the new priority, to the
            // queue; this is ignored after AbortAll.
            _queue.ChangePriority(new Task(owner, threadStart), newPriority);
        }

        public void ChangeProirity(IModelCommand owner, ParameterizedThreadStart threadStart, object parameter, Priority newPriority)
        {
            _queue.ChangePriority(new Task(owner, threadStart, parameter), newPriority);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// The sender is this manager, and the event is raised on whichever thread changed
        /// CurrentTask.
        /// </summary>
        private void OnQueuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("ExecutingTask"));
        }

        #endregion
    }

    #endregion // PriorityModelThread.cs
}
