namespace CommunicationUnit
{
    /// <summary>
    /// Raised when the link to the device drops.
    /// </summary>
    /// <param name="message">What happened.</param>
    public delegate void ConnectionLostHandler(string message);
}
