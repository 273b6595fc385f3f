/*
 * Device type selection. AUTO is zero and therefore the default.
 */
namespace CommonData
{
    public enum eDeviceTypeSelectionMode : int
    {
        AUTO,
        SCM_M,
        SCM_S,
        MUC_M,
        MUC_S
    }
}
