/*
 * Intended command state. Idle is zero and therefore the default.
 */
namespace CommonData
{
    public enum eIntendingCmd : int
    {
        Idle,
        OnConnectingToIPTMasterAndClient,
        OnConnectingToIPTMasterAndRegisterPTarget
    }
}
