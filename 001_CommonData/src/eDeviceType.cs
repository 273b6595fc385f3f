/*
 * Device kinds. UNKNOWN is zero, and the others count up from one.
 */
namespace CommonData
{
    public enum eDeviceType : int
    {
        UNKNOWN = 0,
        ATT_AUTH,
        ATT_SID,
        ATT_MISC,
        Meter,
        SCM_M,
        SCM_S,
        MUC_M,
        MUC_S,
        AMM
    }
}
