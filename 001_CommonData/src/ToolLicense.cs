/*
 * Wraps dntlic.Licence for creating a licence request, checking the licence level and getting its
 * text. Each method builds a new Licence with the same fixed arguments and this assembly's major
 * version. CheckLicense also stores its results in the static fields.
 */
using System;
using System.Windows.Forms;

namespace CommonData
{
    public class ToolLicense
    {
        /// <summary>
        /// Null and -1 until CheckLicense runs. RestDays is filled through that call's out
        /// parameter.
        /// </summary>
        public static Nullable<dntlic.Licence.Level> CurrentLicenseLevel = null;
        public static Int32 RestDays = -1;

        public ToolLicense()
            : base()
        {
        }

        public void LicenseRequest(String filepath, String comment)
        {
            dntlic.Licence licence = new dntlic.Licence(
                "DNT", "SMET", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major);

            licence.GetRequestLicence(filepath, comment);
        }

        public dntlic.Licence.Level CheckLicense()
        {
            dntlic.Licence licence = new dntlic.Licence(
                "DNT", "SMET", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major);

            dntlic.Licence.Level level = licence.GetLevelWithRestricted1Timeout(
                90, 
                "L_V2107", out RestDays);

            CurrentLicenseLevel = level;

            return level;
        }

        public String GetLicenseInformation()
        {
            dntlic.Licence licence = new dntlic.Licence(
                "DNT", "SMET", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major);

            return licence.ToString();
        }
    }
}
