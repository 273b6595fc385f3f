/*
 * Time span choices numbered in declaration order. HOUR is zero and the default.
 */
namespace CommonData
{
    public enum eTimeOption
    {
        HOUR,
        DAY,
        WEEK,
        MONTH,
        INTERVAL,
        LAST
    }
}
