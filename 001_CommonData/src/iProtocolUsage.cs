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
        UNKOWN = 4,

        // The names the handler and the drivers use for the same choices: the transport
        // (plain-text TSC or IP-T) and the IP-T login.
        IP_Cmd_PlainText = USE_PROTOCOL_TSC,
        IP_Cmd_SSL = USE_PROTOCOL_IPT,
        IPT_Scrambled = USE_SCRAMBLED_LOGIN,
        IPT_Public = USE_PUBLIC_LOGIN,
        IProtocolUsage_LPD = USE_PROTOCOL_IPT,
        IProtocolUsage_Telemetry = USE_SCRAMBLED_LOGIN,
        Tcp = USE_PROTOCOL_IPT,
        WithoutProtocol = USE_PUBLIC_LOGIN
    }
}
