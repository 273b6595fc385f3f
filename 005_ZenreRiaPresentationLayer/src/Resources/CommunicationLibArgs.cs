namespace ZenreRia.PresentationLayer.Resources
{
    /// <summary>
    /// Arguments handed to the CommunicationUnit Runner and the texts that report on them.
    /// </summary>
    internal static class CommunicationLibArgs
    {
        /// <summary>
        /// The CU command that reads the firmware version; the device state poll sends it.
        /// </summary>
        internal const string ReadFirmwareVersion = "--read-firmware-version";

        internal const string LoadData = "Load data";

        internal const string SuccessConnection = "Connection to the device established.";

        internal const string FailConnection = "No connection to the device.";
    }
}
