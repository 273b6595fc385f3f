/*
 * Runs one delegate on its own new thread, with console output redirected for the run. It reports
 * completion through the Finished event and an optional delegate invoked through ThreadManager's
 * view invocation. The four constructors choose between a plain and a parameterized start
 * delegate, and whether a finish delegate with arguments is stored. Start sets the process-wide
 * console writer and launches the thread, and ThreadStartWrapper runs the work and then restores a
 * standard-output writer. Stop marks the task aborted and asks the shared Runner to abort, which
 * suppresses the finish delegate but not Finished.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading;
using ZenreRia.PresentationLayer.Commands;

#endregion

namespace ZenreRia.PresentationLayer.DataProviding.Threading
{
    internal sealed class Task
    {
        #region Fields

        /// <summary>
        /// Selects which start delegate ThreadStartWrapper calls; the other one stays null.
        /// </summary>
        private readonly bool _parametrized;

        private readonly ThreadStart _threadStart;

        private readonly ParameterizedThreadStart _parameterizedThreadStart;

        private readonly object _parameter;

        private readonly Delegate _finishUiDelegate;

        private readonly object[] _uiDelegateArgs;

        /// <summary>
        /// Console target during the run; null means a fresh writer on standard output.
        /// </summary>
        private readonly TextWriter _outputStream;

        /// <summary>
        /// Only stored and reported through IsListening; nothing else in this class reads it.
        /// </summary>
        private readonly bool _isListening;

        /// <summary>
        /// Indicates whether current task is aborted or not.
        /// </summary>
        private bool _isAborted;

        private Thread _thread;
        #endregion

        #region .ctor

        /// <summary>
        ///     Initializes an instance of <see cref="Task" /> class.
        /// </summary>
        /// <param name="owner">Creator of the task.</param>
        /// <param name="threadStart">Thread start procedure</param>
        public Task(IModelCommand owner, ThreadStart threadStart, TextWriter outputStream, bool isListening = false)
        {
            this.Owner = owner;
            this._parametrized = false;
            this._threadStart = threadStart;
            this._outputStream = outputStream;
            this._isListening = isListening;
        }

        public Task(IModelCommand owner,
                    ParameterizedThreadStart threadStart,
                    object parameter,
                    TextWriter outputStream,
                    bool isListening = false)
        {
            this.Owner = owner;
            this._parametrized = true;
            this._parameterizedThreadStart = threadStart;
            this._parameter = parameter;
            this._outputStream = outputStream;
            this._isListening = isListening;
        }

        public Task(IModelCommand owner,
                    ThreadStart threadStart,
                    Delegate finishUiDelegate,
                    TextWriter outputStream,
                    bool isListening = false,
                    params object[] args)
        {
            this.Owner = owner;
            this._parametrized = false;
            this._threadStart = threadStart;
            this._finishUiDelegate = finishUiDelegate;
            this._uiDelegateArgs = args;
            this._outputStream = outputStream;
            this._isListening = isListening;
        }

        public Task(IModelCommand owner,
                    ParameterizedThreadStart threadStart,
                    object parameter,
                    Delegate finishUiDelegate,
                    TextWriter outputStream,
                    bool isListening = false,
                    params object[] args)
        {
            this.Owner = owner;
            this._parametrized = true;
            this._parameterizedThreadStart = threadStart;
            this._parameter = parameter;
            this._finishUiDelegate = finishUiDelegate;
            this._uiDelegateArgs = args;
            this._outputStream = outputStream;
            this._isListening = isListening;
        }
        #endregion

        #region Public methods

        public void Start()
        {
            if (this._outputStream != null)
            {
                // Console.SetOut affects the whole process, so output from any thread goes here
                // until the console is set again.
                Console.SetOut(this._outputStream);
            }
            else
            {
                // AutoFlush sends each write to standard output at once instead of holding it in
                // the writer's buffer.
                var consoleWriter = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                Console.SetOut(consoleWriter);
            }
            this._thread = new Thread(this.ThreadStartWrapper);
            this._thread.Start();
        }
        #endregion

        #region Events

        public event EventHandler Finished;
        #endregion

        #region Properties

        /// <summary>
        ///     Gets the thread creator reference.
        /// </summary>
        public IModelCommand Owner { get; private set; }

        public bool IsInvoking
        {
            // True only from thread start until the thread ends, so Stop does nothing before Start
            // or after completion.
            get { return this._thread != null && this._thread.IsAlive; }
        }

        public bool IsListening
        {
            get { return this._isListening; }
        }
        #endregion

        #region Private members

        public void Stop()
        {
            if (this.IsInvoking && this._thread != null)
            {
                this._isAborted = true;
                // The thread itself is not aborted. The Runner's work is cancelled, and the thread
                // continues through ThreadStartWrapper, where _isAborted skips the finish
                // delegate.
                Runner.Instance.Abort();
            }
        }

        private void ThreadStartWrapper()
        {
            try
            {
                if (this._parametrized)
                {
                    this._parameterizedThreadStart(this._parameter);
                }
                else
                {
                    this._threadStart();
                }
                // Restored only after normal completion; if the delegate throws, the console stays
                // pointed at the task's writer.
                var consoleWriter = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                Console.SetOut(consoleWriter);
                // Raised without a null check and before the finish delegate, so a Finished
                // subscriber must be attached before Start; it is raised after Stop as well.
                this.Finished(this, new EventArgs());
                if (this._finishUiDelegate != null && !this._isAborted)
                {
                    // Passes the arguments given to the constructor; constructors without a finish
                    // delegate leave it null, so this branch is skipped.
                    Threading.ThreadManager.Instance.InvokeView(this._finishUiDelegate, this._uiDelegateArgs);
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the automatic re-raise, so the thread ends quietly without
                // running Finished or the finish delegate.
                Thread.ResetAbort();
            }
        }
        #endregion
    }
}
