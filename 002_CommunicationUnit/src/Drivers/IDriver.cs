namespace CommunicationUnit.Drivers
{
    /// <summary>
    /// Link to the device that Communicator speaks through; DriverFactory picks the implementation
    /// from the CommunicationType setting.
    /// </summary>
    internal interface IDriver
    {
        /// <summary>
        /// Opens the link.
        /// </summary>
        DriverOperationResult Init();

        /// <summary>
        /// Closes the link.
        /// </summary>
        void DeInit();

        void Send(string message);

        /// <summary>
        /// Next received part; throws TimeoutException when none arrives in time.
        /// </summary>
        string Receive();

        /// <summary>
        /// Exactly length characters.
        /// </summary>
        string Receive(int length);

        /// <summary>
        /// Receives until a part holds one of entries; index is that entry's position.
        /// </summary>
        string ReceiveUntilContains(string[] entries, out int index);

        bool Connected { get; }

        int ReadInterval { get; set; }

        event ConnectionLostHandler ConnectionLost;
    }
}
