namespace CommunicationUnit.Exceptions
{
    using System;

    /// <summary>
    /// Will thrown when driver accessed when it is unininitialized
    /// </summary>
    internal class DriverUninitializedException : Exception
    {
        /// <summary>
        /// Initializes new instance of class
        /// </summary>
        public DriverUninitializedException()
            : base("Driver not initialized. Run Init method.")
        { }
    }
}
