/*
 * Wraps one DeviceStateListener behind a single shared instance and republishes its state changes
 * to the rest of the presentation layer. The constructor subscribes to both listener events before
 * anything can start listening. Every enable or disable therefore passes through OnDeviceEnabled
 * or OnDeviceDisabled, which update the cached version and then raise this class's own
 * DeviceEnabled, DeviceDisabled and PropertyChanged notifications. IsDeviceEnabled reads the
 * listener's flag directly, while DeviceVersion returns the cached copy.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.IO.Ports;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.DataProviding.ComPortDataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;
using CommunicationUnit;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using System.ComponentModel;

#endregion

namespace ZenreRia.PresentationLayer.DataProviding.DeviceStateDataProviding
{
    public sealed class DeviceStateUtils : INotifyPropertyChanged
    {
        #region Singleton

        private static readonly object _locker = new object();
        /// <summary>
        /// Created in the constructor and readonly, so it is non-null for the whole life of the
        /// instance.
        /// </summary>
        private readonly DeviceStateListener _listener;
        /// <summary>
        /// Null until the first enable, and cleared on every disable.
        /// </summary>
        private string _version;
        private volatile static DeviceStateUtils _instance;

        private IProgressDialog ProgressDialog { get; set; }
        private DeviceStateUtils()
        {
            this._listener = new DeviceStateListener();
            this._listener.DeviceEnabled += this.OnDeviceEnabled;
            this._listener.DeviceDisabled += this.OnDeviceDisabled;
        }

        public static DeviceStateUtils Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            // The first access also creates the listener and attaches both
                            // handlers, all under the lock.
                            _instance = new DeviceStateUtils();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Queried from the system on each access, so the list shows the ports present at that
        /// moment.
        /// </summary>
        public IEnumerable<string> PossibleComPorts { get { return SerialPort.GetPortNames(); } }

        public bool IsDeviceEnabled { get { return this._listener.IsDeviceEnabled; } }

        public string DeviceVersion { get { return this._version; } }

        #region Events

        public event EventHandler<DeviceEnabledEventArgs> DeviceEnabled;

        public event EventHandler<EventArgs> DeviceDisabled;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion 

        #region Public methods

        public void StartDeviceEnabledListening()
        {
            this._listener.StartListening();
        }

        public void StopDeviceEnabledListening()
        {
            if(this._listener != null)
            {
                // The listener thread is aborted first, then a forced disabled pass runs on the
                // calling thread. If the device was enabled, that pass raises DeviceDisabled
                // through the listener's dispatcher. If it was already disabled, the failure
                // message and progress dialog are posted, provided an output provider was fetched
                // earlier.
                this._listener.StopListening();
                this._listener.RunnerThreadStart(true);
            }
        }

        public void UpdateVersionOfSettingTree()
        {
            if (this._listener != null)
            {
                this._listener.UpdateVersionOfSettingTreeStart();
            }
        }

        public void AnswerCheker(Answer answer)
        {
            if(this._listener != null)
            {
                this._listener.AnswerCheker(answer);
            }
        }
        #endregion

        #region Private methods

        private void OnDeviceEnabled(object sender, DeviceEnabledEventArgs e)
        {
            this._version = e.DeviceVersion;
            if (this.DeviceEnabled != null)
            {
                this.DeviceEnabled(sender, e);
            }
            if (this.PropertyChanged != null)
            {
                // By the time this runs, IsDeviceEnabled already reads true, because the listener
                // sets its flag before raising the event.
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsDeviceEnabled")); 
                this.PropertyChanged(this, new PropertyChangedEventArgs("DeviceVersion"));
            }
        }

        /// <summary>
        /// Public, with the listener's disable signature. With disconnect true, it first aborts
        /// ThreadManager's current task and stops listening, then reports IsDeviceDisabled to
        /// ThreadManager. Stopping runs a forced pass, so if the listener still considers the
        /// device enabled, this method is re-entered with disconnect false before the rest of this
        /// call runs.
        /// </summary>
        public void OnDeviceDisabled(object sender, EventArgs e, bool disconnect)
        {
            if(disconnect)
            {
                ThreadManager.Instance.AbortCurrentTask();
                this.StopDeviceEnabledListening();
                ThreadManager.Instance.OnThreadManagerPropertyChanged(this, new PropertyChangedEventArgs("IsDeviceDisabled"));
            }
            // Cleared before subscribers run, so they read an empty DeviceVersion.
            this._version = "";
            if (this.DeviceDisabled != null)
            {
                // The disconnect flag is not passed on, so subscribers of this event cannot tell
                // the two cases apart.
                this.DeviceDisabled(sender, e);
            }
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsDeviceEnabled")); 
                this.PropertyChanged(this, new PropertyChangedEventArgs("DeviceVersion"));
            }
        }

        #endregion
    }
}
