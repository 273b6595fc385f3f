/*
 * Static product identity. ToolType chooses among SCM, AMM and MUC, and Version, Name and Company
 * derive their text from it. The FORCING flags take priority in the order SCM, AMM, MUC. With no
 * flag set, CommonResources.getLMRegistryKey is queried on every access, and SCM is the fallback.
 * All four property setters are empty, so assignments are ignored.
 */
using System;

namespace CommonData
{
    public class VersionInfo
    {
		public static bool FORCING_TOOLTYPE_SCM = false;
		public static bool FORCING_TOOLTYPE_AMM = false;
		public static bool FORCING_TOOLTYPE_MUC = false;

        public static eToolType ToolType
        {
            get
            {
                // SCM is also the result when no flag is set and the lookup returns null.
                eToolType TT = eToolType.SCM;

                if (FORCING_TOOLTYPE_SCM) TT = eToolType.SCM;
                else if (FORCING_TOOLTYPE_AMM) TT = eToolType.AMM;
                else if (FORCING_TOOLTYPE_MUC) TT = eToolType.MUC;
                else
                {
                    // Else, use value from registry
                    string toolType = CommonResources.getLMRegistryKey(@"SOFTWARE\Dr. Privolix Telekommunikation\SMET\Version", "Behaviour");

                    if (toolType != null)
                    {
                        // ToUpper makes the match case-insensitive; any other text also gives SCM.
                        switch (toolType.ToUpper())
                        {
                            case "SCM":
                                TT = eToolType.SCM;
                                break;

                            case "AMM":
                                TT = eToolType.AMM;
                                break;

                            case "MUC":
                                TT = eToolType.MUC;
                                break;

                            default:
                                TT = eToolType.SCM;
                                break;
                        }
                    }
                }
                return TT;
            }

            set { }
        }

        private const string version = "V0.007";
        /// <summary>
        /// Starts from the constant. AMM appends a simulation note that repeats the version, SCM
        /// and MUC keep it bare, and DEBUG_MODE_SAVETOFILE appends a quoted -F marker.
        /// </summary>
        public static string Version
        {
            get 
            {
                string retString = version;

                switch (ToolType)
                {
                    case eToolType.SCM:
                        break;

                    case eToolType.AMM:
                        retString += " (AMM Simulation " + version + ")";
                        break;

                    case eToolType.MUC:
                        break;

                    default:
                        break;
                }
				if (DEBUG_MODE_SAVETOFILE)
				{
					retString += " \"-F\"";
				}

                return retString;
            }

            set { }
        }

		public static bool DEBUG_MODE = false;
		/// <summary>
		/// Besides its own use, this flag changes the text that Version reports.
		/// </summary>
		public static bool DEBUG_MODE_SAVETOFILE = false;

        /// <summary>
        /// All three tool types give the same name; only an undefined enum value gives an empty
        /// string.
        /// </summary>
        public static string Name
        {
            get 
            {
                string retString = "";
                switch (ToolType){
                    case eToolType.SCM:
                        retString = "SCM/MUC EXPERTool";
                        break;

                    case eToolType.AMM:
                        retString = "SCM/MUC EXPERTool";
                        break;

                    case eToolType.MUC:
                        retString = "SCM/MUC EXPERTool";
                        break;

                    default:
                        break;
                }
                return retString;
            }

            set { }
        }

        /// <summary>
        /// All three tool types give the same value; an undefined enum value gives an empty string.
        /// </summary>
        public static string Company
        {

            get
            {
                string retString = "";
                switch (ToolType)
                {
                    case eToolType.SCM:
                        retString = "Dr. Privolix Telekommunikation GmbH";
                        break;

                    case eToolType.MUC:
                        retString = "Dr. Privolix Telekommunikation GmbH";
                        break;

                    case eToolType.AMM:
                        retString = "Dr. Privolix Telekommunikation GmbH";
                        break;

                    default:
                        break;
                }
                return retString;
            }

            set { }
        }
		

    }



}
