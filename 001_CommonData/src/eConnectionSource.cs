/*
 * Connection sources with fixed numbers; UNKNOWN is zero, which is the type's default value.
 */
namespace CommonData
{
    public enum eConnectionSource : int
    {
        UNKNOWN = 0,
        LAN = 1,
        IPT = 2,
        IPTAMMSIM = 3,
        MODEM = 4,
        OFFLINE = 5
    }
}
