/*
 * Two small holders: a pair of ints and a pair of strings.
 */
namespace CommonData
{
    public class DoubleInt
    {
        public int i1 = 0;
        public int i2 = 0;
    }

    public class DoubleString
    {
        public string s1 = "";
        public string s2 = "";
    }
}
