/*
 * Read sources with fixed numbers. UNKNOWN is zero, the type's default.
 */
namespace CommonData
{
    public enum eReadSource : int
    {
        UNKNOWN = 0,
        IMPORT = 1,
        CACHE = 2,
        MUC = 3,
        DEFAULT = 4
    }
}
