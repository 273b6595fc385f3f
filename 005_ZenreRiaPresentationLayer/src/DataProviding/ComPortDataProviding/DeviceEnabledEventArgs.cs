#region Using Directives

using System;
using System.IO.Ports;

#endregion

namespace ZenreRia.PresentationLayer.DataProviding.ComPortDataProviding
{
    /// <summary>
    /// Presents an information about device enamble state changing.
    /// </summary>
    public sealed class DeviceEnabledEventArgs : EventArgs
    {
        #region .ctor

        public DeviceEnabledEventArgs(string deviceVersion)
        {
            this.DeviceVersion = deviceVersion;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the device version.
        /// </summary>
        public string DeviceVersion { get; private set; }
        #endregion
    }
}
