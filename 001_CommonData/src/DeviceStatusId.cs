/*
 * Device job states. Values follow declaration order from zero, so inserting a member renumbers
 * every later one.
 */
namespace CommonData
{
    public enum DeviceStatusId
    {
        Idle,
        Initialized,
        WaitingForRsp,
        Processing,
        NoConnection,
        ConnectionLost,
        LoginRejected,
        ResponseTimeout,
        Done,
        Abbort,
        Once
    }
}
