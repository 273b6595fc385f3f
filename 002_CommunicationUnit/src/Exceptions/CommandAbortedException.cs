/*
 * Exception that keeps the received-data string given to its constructor and exposes it read-only
 * through ReceivedData.
 */
namespace CommunicationUnit.Exceptions
{
    using System;

    internal class CommandAbortedException : Exception
    {
        private string receivedData;

        public CommandAbortedException(string receivedData)
        {
            this.receivedData = receivedData;
        }

        public string ReceivedData
        {
            get
            {
                return receivedData;
            }
        }
    }
}
