namespace CommonData
{
    /// <summary>
    /// Values are fixed explicitly; UNKOWN is 4, not zero, so a default field reads as
    /// USE_PROTOCOL_TSC.
    /// </summary>
    public enum iProtocolUsage : int
    {
        USE_PROTOCOL_TSC = 0,
        USE_PROTOCOL_IPT = 1,
        USE_SCRAMBLED_LOGIN = 2,
        USE_PUBLIC_LOGIN = 3,
        UNKOWN = 4
    }
}
