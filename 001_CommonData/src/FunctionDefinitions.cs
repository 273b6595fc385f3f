/*
 * Defines string identifiers for function blocks and for the functions (commands) inside them as
 * public constants, grouped into two classes.
 */
using System.Windows.Forms;


namespace CommonData
{
    // IDs der verwendeten Funktionsblöcke
    public class FunctionCollectionId
    {
        /// <summary>
        /// Code comparing against these identifiers sees each string value, not the constant name.
        /// Several values differ from their names, so stored or received identifiers must match the
        /// value exactly.
        /// </summary>
        public const string DUMMY = "DUMMY";
        public const string GSM = "GSM";
        public const string GPRS = "GPRS";
        public const string IPT = "IPT";
        public const string PLC = "PLC";
        public const string LAN_BB = "LAN_BB";
        public const string Firmware_SCM = "Firmware_SCM";
        public const string Firmware_MUC = "Firmware_MUC";
        /// <summary>
        /// Interfaces_SCM holds "Interfaces_DC", not a string built from its own name.
        /// </summary>
        public const string Interfaces_SCM = "Interfaces_DC";
        public const string Interfaces_DC_DSL = "Interfaces_DC_DSL";
        public const string Interfaces_GPRS = "Interfaces_GPRS";
        public const string Interfaces_GPRS_DSL = "Interfaces_GPRS_DSL";
        public const string Interfaces_PLC = "Interfaces_PLC";
        public const string Interfaces_DSL = "Interfaces_DSL";
        public const string NTP = "NTP";
        public const string NTP_PLC = "NTP_PLC";
        public const string Rights = "Rights";
        public const string BJ_SQI = "BJ_SQI";
        public const string BJ_XQI = "BJ_XQI";
        public const string BJ_BSQI = "BJ_BSQI";
        public const string Misc = "Misc";     
        /// <summary>
        /// Meter holds "MeterSchedule", while FunctionItemId.MeterSchedule holds "DC_Push". The two
        /// constants therefore do not share a value even though the names suggest a match.
        /// </summary>
        public const string Meter = "MeterSchedule";
        public const string Devices = "Devices";
        public const string Devices_DSL = "Devices_DSL";
        public const string Devices_GPRS = "Devices_GPRS";
        public const string Devices_PLC = "Devices_PLC";
        public const string Push = "Push";
        public const string WmBus = "WmBus";
        public const string GeneralMUC = "GeneralMUC";
        public const string GeneralSCM = "GeneralSCM";
        public const string Installation = "Installation";

        public const string MeterData = "MeterData";
        public const string MeterDataDC = "MeterDataDC";
        public const string EDL_PLC = "EDL_PLC";
        public const string EDL_GPRS = "EDL_GPRS";
        public const string EDL_DSL = "EDL_DSL";
        /// <summary>
        /// AMM_KeyExchange and AMM_MsgCenter hold the same strings in both classes, so a single
        /// string can name both a block and a function.
        /// </summary>
        public const string AMM_KeyExchange = "AMM_KeyExchange";
        public const string AMM_MsgCenter = "AMM_MsgCenter";
        
    }

    // IDs der verwendeten Funktionen (Kommandos)
    public class FunctionItemId
    {
        /// <summary>
        /// Function identifiers, kept separate from the block identifiers above. Installation and
        /// the two AMM values are the same strings as their block counterparts.
        /// </summary>
        public const string DUMMY = "DUMMY";
        public const string GSM_Change = "GSM_Change";
        public const string GPRS_Change = "GPRS_Change";
        public const string IPT_Change = "IPT_Change"; 
        public const string PLC_Channels_Change = "PLC_Channels_Change";
        /// <summary>
        /// PLC_Interface_Change holds "PLC_DC_Change", not its own name.
        /// </summary>
        public const string PLC_Interface_Change = "PLC_DC_Change";
        public const string PLC_Status = "PLC_Status";
        public const string FW_Management = "FW_Management";
        public const string FW_Upload = "FW_Upload";
        public const string FW_Plc_Dist_Upload = "FW_Plc_Dist_Upload";
        public const string FW_Plc_Dist_Activation = "FW_Plc_Dist_Activation";

        public const string User_IF_Change = "User_IF_Change";
        public const string User_WAN_IF_Change = "User_WAN_IF_Change";

        public const string Meter_IF_Change = "Meter_IF_Change";
        public const string NTP_Change = "NTP_Change";
        public const string Set_UTC_Time = "Set_UTC_Time";
        public const string Create_New_User = "Create_New_User";
        public const string Change_User_Rights = "Change_User_Rights";
        public const string Change_BJ_SQI = "Change_BJ_SQI";
        public const string Change_BJ_XQI = "Change_BJ_XQI";
        public const string Change_BJ_BSQI = "Change_BJ_BSQI";
        public const string Read_Miscellenous = "Read_Miscellenous";

        /// <summary>
        /// MeterSchedule holds "DC_Push". Matching on "MeterSchedule" would find the block
        /// identifier instead.
        /// </summary>
        public const string MeterSchedule = "DC_Push";
        public const string Installationsparameter = "Installationsparameter";
        public const string RoutingTable = "RoutingTable";

        public const string Find_Sensors_Actors = "Find_Sensors_Actors";

        public const string EDL_Meter_List = "EDL_Meter_List";
        public const string Activate = "Activate";
        public const string Deactivate = "Deactivate";
        public const string Erase = "Erase";

        public const string Change_Push = "Change_Push";
        public const string Change_WMBUS = "Change_WMBUS";

        public const string Read_Status = "Read_Status";
        public const string Reset_Status = "Reset_Status";
        public const string LogInData = "LogInData";
        public const string Read_Dev_Logbook = "Read_Dev_Logbook";
        public const string Erase_Dev_Logbook = "Erase_Dev_Logbook";
        public const string Read_Snapshot_Logbook = "Read_Snapshot_Logbook";
        public const string Change_SummerWinterTime = "Change_SummerWinterTime";
        public const string Template_EDLMeter = "Template_EDLMeter";

        public const string SweepMirror = "SweepMirror";

        /// <summary>
        /// Change_Season_Rules holds "Change_SeasonRules", which has no underscore between Season
        /// and Rules.
        /// </summary>
        public const string Change_Season_Rules = "Change_SeasonRules";
        public const string Change_EDL_Interface = "Change_EDL_Interface";
        public const string MUC_Reset = "MUC_Reset";
        public const string Installation = "Installation";
        public const string MUC_Read_Complete = "MUC_Read_Complete";
        public const string MUC_Read_ToXml = "MUC_Read_ToXml";
        public const string Meter_Collector = "Meter_Collector";
        public const string Meter_Push = "Meter_Push";
        public const string Change_Col = "Change_Col";

        public const string Read_DSL = "Read_DSL";
        public const string Write_DSL = "Write_DSL";
        /// <summary>
        /// Change_LAN holds "Change_DSL", so it matches the DSL-named strings of Read_DSL and
        /// Write_DSL rather than a LAN-named one.
        /// </summary>
        public const string Change_LAN = "Change_DSL";
        public const string PLC_Topo = "PLC_Topo";

        public const string AMM_KeyExchange = "AMM_KeyExchange";
        public const string AMM_MsgCenter = "AMM_MsgCenter";
    }
}
