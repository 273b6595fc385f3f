/*
 * Watches whether a device answers a firmware-version request and turns changes into DeviceEnabled
 * and DeviceDisabled notifications, raised on the thread that started listening. StartListening
 * records that thread's dispatcher and launches a thread that hands RunnerThreadStart to
 * ThreadManager's listening invocation. Each RunnerThreadStart call asks the communication runner
 * for the firmware version and compares the result with the remembered enabled flag and version.
 * It then raises events through the recorded dispatcher. The enabled flag, the version, the output
 * provider and the progress dialog are shared between the listening thread and callers such as
 * StopListening, SetDisconnected and forced disabled passes.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Linq;
using System.Threading;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.DataProviding.ComPortDataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;

#endregion

namespace ZenreRia.PresentationLayer.DataProviding.DeviceStateDataProviding
{
    internal sealed partial class DeviceStateListener
    {

        #region Constants and Fields

        /// <summary>
        /// Both intervals equal int.MaxValue, so SleepInterval returns the same value whichever
        /// state the device is in.
        /// </summary>
        private const int SLEEP_INTERVAL_WHEN_ENABLED = int.MaxValue;

        private const int SLEEP_INTERVAL_WHEN_DISABLED = int.MaxValue;

        private Thread _thread;

        private Dispatcher _mainThreadDispatcher;

        /// <summary>
        /// Last known state, written only by RunnerThreadStart. It starts false, so the first
        /// successful read counts as a change.
        /// </summary>
        private bool _deviceEnabled;

        private string _version;

        /// <summary>
        /// Explicit backing delegates. OnDeviceEnabled and OnDeviceDisabled call them without a
        /// null check, so a handler must be attached before either event is raised.
        /// </summary>
        private EventHandler<DeviceEnabledEventArgs> _deviceEnabledHandlers;

        private DeviceDisabledHandler _deviceDisabledHandlers;

        private IOutputProvider outputProvider;

        private IProgressDialog progressDialog;

        #endregion

        #region Delegates

        /// <summary>
        /// The third argument tells subscribers whether the loss should also stop listening and the
        /// current task; this listener always passes false.
        /// </summary>
        public delegate void DeviceDisabledHandler(object sender, EventArgs args, bool disconnect);

        #endregion

        #region Public Events

        public event EventHandler<DeviceEnabledEventArgs> DeviceEnabled
        {
            add { this._deviceEnabledHandlers += value; }
            remove { this._deviceEnabledHandlers -= value; }
        }

        public event DeviceDisabledHandler DeviceDisabled
        {
            add { this._deviceDisabledHandlers += value; }
            remove { this._deviceDisabledHandlers -= value; }
        }

        #endregion

        #region Properties

        public bool IsDeviceEnabled
        {
            get { return this._deviceEnabled; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts listening.
        /// </summary>
        public void StartListening()
        {
            this._thread = new Thread(this.ListeningThreadStart);
            // Dispatcher.FromThread returns null when the calling thread has no dispatcher. This
            // must therefore be called from a thread that has one, for the later Invoke calls to
            // work.
            this._mainThreadDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            this._thread.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void StopListening()
        {
            if (this._thread != null)
            {
                // Only the thread is ended; the enabled flag and stored version keep their values.
                this._thread.Abort();
            }
        }
        #endregion

        #region Private members

        private int SleepInterval
        {
            get { return this._deviceEnabled ? SLEEP_INTERVAL_WHEN_ENABLED : SLEEP_INTERVAL_WHEN_DISABLED; }
        }

        private void ListeningThreadStart()
        {
            // The lambda calls RunnerThreadStart with forceDisabled left false, so a real firmware
            // read is attempted.
            ThreadManager.Instance.InvokeListening(new ThreadStart(() => { 
                RunnerThreadStart();                
            })); 
        }

        public void SetDisconnected()
        {
            // Raises the disable synchronously on the recorded dispatcher without changing
            // _deviceEnabled. If the flag was true, a later successful read with the same version
            // raises nothing new.
            _mainThreadDispatcher.Invoke(new Action(OnDeviceDisabled));
        }

        public void RunnerThreadStart(bool forceDisabled = false)
        {
            var originalOutput = Console.Out;
            // Console output is silenced while the runner executes so its text does not reach the
            // user output; it is restored once the runner has returned or failed.
            Console.SetOut(TextWriter.Null);
            Answer answer = null;
            try
            {
                // The dialog is fetched once and kept, even by a forced call, because the failure
                // branch below needs it.
                if (progressDialog == null)
                {
                    progressDialog = DataProvider.Instance.Get<IProgressDialog>(this);
                }
                if (!forceDisabled)
                {
                    // The output provider is refetched on every real read. A forced call keeps the
                    // previous one, or null if no read has ever run.
                    outputProvider = DataProvider.Instance.Get<IOutputProvider>(this);
                    // Only the first answer in the runner's result sequence is examined.
                    answer = Runner.Instance.Execute(new[] { CommunicationLibArgs.ReadFirmwareVersion }).ElementAt(0);
                }
            }
            finally
            {
                Console.SetOut(originalOutput);
            }
            // Enabled means the answer is a ReadFirmwareVersionAnswer. A forced call, a null
            // answer or any other answer type counts as disabled.
            var deviceEnabledNew = !forceDisabled && answer != null && answer is ReadFirmwareVersionAnswer;
            if (deviceEnabledNew != this._deviceEnabled)
            {
                this._deviceEnabled = deviceEnabledNew;
                // Example: the previous state was false and the answer carries a version. The
                // success message is written, the version is stored, and DeviceEnabled is raised
                // with that version.
                if (deviceEnabledNew)
                {
                    ThreadManager.Instance.InvokeView(new Action<string>(outputProvider.Write), CommunicationLibArgs.SuccessConnection);
                    var version = (answer as ReadFirmwareVersionAnswer).Version;
                    this._version = version;
                    this._mainThreadDispatcher.Invoke(new Action<string>(OnDeviceEnabled), version);
                }
                else
                {
                    this._mainThreadDispatcher.Invoke(new Action(OnDeviceDisabled));
                }
            }
            else
            {
                if (deviceEnabledNew)
                {
                    var version = (answer as ReadFirmwareVersionAnswer).Version;
                    if (this._version != version)
                    {
                        this._version = version;
                        // A different version while staying enabled reaches subscribers as a
                        // disable followed by an enable carrying the new version.
                        this._mainThreadDispatcher.Invoke(new Action(OnDeviceDisabled));
                        this._mainThreadDispatcher.Invoke(new Action<string>(OnDeviceEnabled), version);
                    }
                }
                else
                {
                    // The device is still disabled and no output provider has ever been fetched,
                    // as happens when only forced calls have run, so nothing is reported.
                    if (outputProvider == null)
                    {
                        return;
                    }
                    ThreadManager.Instance.InvokeView(new Action<string>(outputProvider.Write), CommunicationLibArgs.FailConnection);
                    // BeginInvokeView queues the dialog call without waiting, unlike the
                    // synchronous message write just before it.
                    ThreadManager.Instance.BeginInvokeView(new Action<bool, string>(progressDialog.ProgressDialogShow), false, Variable.Connect);
                }
            }
        }

        public void UpdateVersionOfSettingTreeStart()
        {
            ThreadManager.Instance.InvokeView(new Action(UpdateVersionOfSettingTree));
        }

        private void OnDeviceEnabled(string version)
        {
            this._deviceEnabledHandlers(this, new DeviceEnabledEventArgs(version));
        }

        private void OnDeviceDisabled()
        {
            // Always passes disconnect as false, so subscribers clear their state but do not tear
            // down listening.
            this._deviceDisabledHandlers(this, new EventArgs(), false);
        }

        #endregion
    }
}
