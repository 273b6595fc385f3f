// Stand-in for the outside dntlic licence library, which cannot be had here. It holds only what
// CommonData.ToolLicense calls. It grants nothing: every check answers the lowest level with no
// rest days, and a licence request is written to a file with what identifies it.
using System;
using System.IO;

namespace dntlic
{
    public class Licence
    {
        public enum Level { None }

        private readonly string vendor;
        private readonly string product;
        private readonly int version;

        public Licence(string vendor, string product, int version)
        {
            this.vendor = vendor;
            this.product = product;
            this.version = version;
        }

        public void GetRequestLicence(string filepath, string comment)
        {
            File.WriteAllLines(filepath, new[] {
                "Vendor=" + vendor, "Product=" + product, "Version=" + version,
                "Machine=" + Environment.MachineName, "Comment=" + comment });
        }

        public Level GetLevelWithRestricted1Timeout(int timeoutDays, string feature, out int restDays)
        {
            restDays = 0;
            return Level.None;
        }

        public override string ToString()
        {
            return vendor + " " + product + " " + version + ": no licence";
        }
    }
}
