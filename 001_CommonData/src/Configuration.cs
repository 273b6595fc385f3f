/*
 * Saves and restores two kinds of state as XML through DataSet: the settings held in static
 * CommonResources fields, and a device list shown in a DataGridView together with a broadcast
 * timestamp. Each kind is a pair of files under CommonResources.CONFIGURATION_PATH, a schema file
 * and a data file. The save methods write both files, and the read methods need both to exist. The
 * save and read sides agree only through table and column name strings. Exceptions are caught and
 * discarded, so a failed read leaves the current values in place.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;

namespace CommonData
{
    /// <summary>
    /// Holds only static members. The two flags below let callers skip writing or reading the
    /// settings file; the broadcast methods never check them.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// When true, saveConfig returns before building anything, so the settings files on disk
        /// stay as they were.
        /// </summary>
        public static bool DoNotSaveConfig = false;
        /// <summary>
        /// When true, readConfig returns at once, and every CommonResources setting keeps the value
        /// it already had.
        /// </summary>
        public static bool DoNotReadConfig = false;

        /// <summary>
        /// The static initializer computes these four paths once from
        /// CommonResources.CONFIGURATION_PATH, so a later change to that path is not seen here.
        /// Each schema path pairs with the data path on the next line.
        /// </summary>
        private static string cfgXmlSchema = Path.Combine(CommonResources.CONFIGURATION_PATH, "config_schema.xml");
        private static string cfgXml = Path.Combine(CommonResources.CONFIGURATION_PATH, "config.xml");
        /// <summary>
        /// Broadcast pair, written by saveBroadcast and read by readBroadcast. It is kept apart
        /// from the settings pair, so saving one kind never overwrites the other.
        /// </summary>
        private static string broadcastXmlSchema = Path.Combine(CommonResources.CONFIGURATION_PATH, "broadcast_schema.xml");
        private static string broadcastXml = Path.Combine(CommonResources.CONFIGURATION_PATH, "broadcast.xml");


        /// <summary>
        /// Instances carry no state; all work is done through the static methods.
        /// </summary>
        public Configuration()
            : base()
        { }


        /// <summary>
        /// Writes the grid's rows to the broadcast files. Cells are mapped by position, not by
        /// column header: cell 0 to ServerID, 1 to IP, 2 to Manufacturer, 3 to Type. readBroadcast
        /// adds values back in that same order, so the grid's column order must stay the same on
        /// both sides.
        /// </summary>
        public static void saveBroadcast(DataGridView dgv)
        {
            try
            {
                // The DataSet name becomes the XML root element. readBroadcast does not check it
                // and finds tables by name instead.
                DataSet ds = new DataSet("Broadcast");
                // If anything in this block throws, the code after it still writes the files with
                // whatever tables were added so far. The Device table is added only after its loop
                // ends, so a failure mid-loop leaves a file holding the timestamp table alone.
                try
                {
                    // This spelling must match the string readBroadcast compares table names
                    // against. The settings file uses the same table name, but in its own DataSet
                    // and file.
                    DataTable _table_misc = new DataTable("Miscelleous");
                    _table_misc.Columns.Add("Timestamp", typeof(string));
                    // One row carrying the current CommonResources.broadcastTimestamp, which
                    // readBroadcast writes back into the same field.
                    DataRow _row_misc = _table_misc.NewRow();
                    _row_misc["Timestamp"] = CommonResources.broadcastTimestamp;
                    _table_misc.Rows.Add(_row_misc);

                    ds.Tables.Add(_table_misc);

                    // All four columns are strings whatever type the grid cells hold, because each
                    // cell is stored through ToString.
                    DataTable _table = new DataTable("Device");
                    _table.Columns.Add("ServerID", typeof(string));
                    _table.Columns.Add("IP", typeof(string));
                    _table.Columns.Add("Manufacturer", typeof(string));
                    _table.Columns.Add("Type", typeof(string));

                    DataRow _row;

                    // Every row in the collection is written, including an empty one.
                    // readBroadcast drops rows whose four values are all empty.
                    foreach (DataGridViewRow row in dgv.Rows)
                    {
                        _row = _table.NewRow();

                        // Position counter that the switch maps to a column. A row's cells are
                        // enumerated in column index order.
                        int cellIndex = 0;
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            // Example: cells ["7", "b", null, "d"] give ServerID "7", IP "b",
                            // Manufacturer unset, Type "d". A fifth cell would reach the default
                            // branch and be dropped.
                            switch (cellIndex)
                            {
                                case 0:
                                    // A null cell leaves the column unset, so the row holds
                                    // DBNull, and WriteXml omits that element for the row.
                                    if (cell.Value != null)
                                        _row["ServerID"] = cell.Value.ToString();
                                    break;
                                case 1:
                                    if (cell.Value != null)
                                        _row["IP"] = cell.Value.ToString();
                                    break;
                                case 2:
                                    if (cell.Value != null)
                                        _row["Manufacturer"] = cell.Value.ToString();
                                    break;
                                case 3:
                                    if (cell.Value != null)
                                        _row["Type"] = cell.Value.ToString();
                                    break;
                                // Cells past index 3 are ignored, so extra grid columns are never
                                // saved.
                                default: break;
                            }

                            cellIndex++;
                        }

                        // Added even when every cell was null, so the saved row count equals the
                        // grid's row count.
                        _table.Rows.Add(_row);
                    }
                    ds.Tables.Add(_table);
                }
                catch { }

                // Nothing is written unless CommonResources.CreateDirectory returns true;
                // otherwise any older files stay as they were.
                if (CommonResources.CreateDirectory(CommonResources.CONFIGURATION_PATH))
                {
                    // The schema is written before the data, and both files are rewritten as a
                    // pair. readBroadcast reads this schema before the data, so column definitions
                    // come from it rather than being inferred.
                    ds.WriteXmlSchema(broadcastXmlSchema);
                    ds.WriteXml(broadcastXml);
                }
            }
            catch { }
        }


        /// <summary>
        /// Appends the saved devices to the grid and restores the broadcast timestamp. Rows already
        /// in the grid are kept, so calling this twice adds each device twice. Clear the grid
        /// beforehand if that is not wanted.
        /// </summary>
        public static void readBroadcast(DataGridView dgv)
        {
            // INFO: Es werden nur die in der Konfigurationsdatei vorhandenen Spaltennamen ausgelesen. Vorhandene aber nicht in der Konfigurationsdatei angegebene Spaltennamen werden nicht ausgelesen

            try
            {
                // Unnamed DataSet; the schema read below supplies the tables and columns.
                DataSet ds = new DataSet();

                // If either file is missing, nothing is read: the grid is unchanged and the
                // timestamp keeps its value.
                if (File.Exists(broadcastXmlSchema) && File.Exists(broadcastXml))
                {
                    // Reading the schema first fixes the tables and columns, so ReadXml fills them
                    // instead of inferring a layout from the data file.
                    ds.ReadXmlSchema(broadcastXmlSchema);
                    ds.ReadXml(broadcastXml);

                    // An exception inside these loops ends the load at that row. Devices already
                    // added stay in the grid, and the timestamp is restored only if its table came
                    // earlier.
                    try
                    {
                        // Tables are visited in the order the schema defines them. Each row is
                        // checked against both known names, and rows of any other table are
                        // skipped.
                        foreach (DataTable table in ds.Tables)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                // Tables are told apart by name, which must match the names
                                // written in saveBroadcast. A row whose cell was null when saved
                                // holds DBNull here, which reads back as an empty string.
                                if (row.Table.ToString() == "Device")
                                {
                                    // Defaults for columns the file does not define, so a file
                                    // lacking a column still loads with that field empty.
                                    String _ServerID = "";
                                    String _IP = "";
                                    String _Manufacturer = "";
                                    String _Type = "";

                                    if (row.Table.Columns.Contains("ServerID"))
                                    {
                                        _ServerID = row["ServerID"].ToString();
                                    }
                                    if (row.Table.Columns.Contains("IP"))
                                    {
                                        _IP = row["IP"].ToString();
                                    }
                                    if (row.Table.Columns.Contains("Manufacturer"))
                                    {
                                        _Manufacturer = row["Manufacturer"].ToString();
                                    }
                                    if (row.Table.Columns.Contains("Type"))
                                    {
                                        _Type = row["Type"].ToString();
                                    }
                                    // The grid's new-row placeholder is saved with no cell set;
                                    // it is no device and is not read back.
                                    if ((_ServerID + _IP + _Manufacturer + _Type).Length > 0)
                                        dgv.Rows.Add(new Object[] { _ServerID, _IP, _Manufacturer, _Type });
                                }
                                // This name must match the timestamp table written by
                                // saveBroadcast. If that table held several rows, the last row
                                // read sets the timestamp.
                                if (row.Table.ToString() == "Miscelleous")
                                {
                                    if (row.Table.Columns.Contains("Timestamp"))
                                    {
                                        // Overwrites the shared field that saveBroadcast writes
                                        // out again on the next save.
                                        CommonResources.broadcastTimestamp = row["Timestamp"].ToString();
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds one DataSet from the current CommonResources values, with a single-row table per
        /// group of settings, then writes it as schema plus data. The table and column names here
        /// are the keys readConfig looks up, so any rename or new column must be mirrored there, or
        /// the value will not load.
        /// </summary>
        public static void saveConfig()
        {
            try
            {
                // Checked inside the try but before any work; with the flag set, neither file is
                // touched.
                if (DoNotSaveConfig == true)
                {
                    return;
                }

                // The DataSet name is the XML root element; readConfig does not check it.
                DataSet ds = new DataSet("ExperTool");

                // Each table is built in its own try, so a failure in one group does not stop the
                // rest from being saved. Each table is added to the DataSet before its row is
                // filled. If filling throws, the file still holds that table with no rows;
                // readConfig then fails on Rows[0] for it and keeps the current values for that
                // group.
                try
                {
                    // Settings
                    DataTable tableSettings = new DataTable("Miscelleous");
                    // The column types set here end up in the schema file, and readConfig's casts
                    // rely on them: bool columns are read back with a bool cast, and int columns
                    // with an int cast.
                    tableSettings.Columns.Add("ClearDJAfterConnected", typeof(bool));
                    tableSettings.Columns.Add("DeviceTypeSelectionMode", typeof(int));
                    tableSettings.Columns.Add("NotifyByConnectionLost", typeof(bool));
                    tableSettings.Columns.Add("MUCPasswordIsPlainText", typeof(bool));
                    tableSettings.Columns.Add("SaveMUCAccessData", typeof(bool));
                    tableSettings.Columns.Add("BroadcastFilterText", typeof(string));
                    tableSettings.Columns.Add("CentralConfigPath", typeof(string));
                    tableSettings.Columns.Add("CentralConfigSelectedIPTID", typeof(string));

                    ds.Tables.Add(tableSettings);

                    DataRow rowSettings = tableSettings.NewRow();

                    rowSettings["ClearDJAfterConnected"] = CommonResources.clearDJsAfterConnected;
                    // Stored as its int value. readConfig casts the stored value straight back to
                    // eDeviceTypeSelectionMode, so renumbering that enum changes what saved files
                    // mean.
                    rowSettings["DeviceTypeSelectionMode"] = (int)CommonResources.deviceTypeSelectionMode;
                    rowSettings["NotifyByConnectionLost"] = CommonResources.NotifyByConnectionLost;
                    rowSettings["MUCPasswordIsPlainText"] = CommonResources.MUCPasswordIsPlainText;
                    rowSettings["SaveMUCAccessData"] = CommonResources.SaveMUCAccessData;
                    rowSettings["BroadcastFilterText"] = CommonResources.BroadcastFilterText;
                    rowSettings["CentralConfigPath"] = CommonResources.CentralConfigPath;
                    rowSettings["CentralConfigSelectedIPTID"] = CommonResources.CentralConfigSelectedIPTID;

                    tableSettings.Rows.Add(rowSettings);
                }
                catch { }

                try
                {
                    // Language
                    DataTable tableLanguage = new DataTable("Language");
                    // Single value, read back with ToString, so an empty value loads as an empty
                    // string instead of failing.
                    tableLanguage.Columns.Add("LanguageId", typeof(string));

                    ds.Tables.Add(tableLanguage);

                    DataRow rowLanguage = tableLanguage.NewRow();

                    rowLanguage["LanguageId"] = CommonResources.CurrentLanguageID;

                    tableLanguage.Rows.Add(rowLanguage);
                }
                catch { }

                try
                {
                    // Timeout
                    DataTable tableTimeout = new DataTable("Timeout");
                    // Both timeout values are int columns; readConfig reads them back with (int)
                    // casts, which need the typed column from the schema.
                    tableTimeout.Columns.Add("All", typeof(int));
                    tableTimeout.Columns.Add("Factor", typeof(int));

                    ds.Tables.Add(tableTimeout);

                    DataRow rowTimeout = tableTimeout.NewRow();

                    rowTimeout["All"] = CommonResources.Timeout_All;
                    rowTimeout["Factor"] = CommonResources.Timeout_Factor;

                    tableTimeout.Rows.Add(rowTimeout);
                }
                catch { }

                try
                {
                    // IPT
                    DataTable tableIpt = new DataTable("IPT");
                    // These column names are the keys readConfig's IPT block looks up. Port is the
                    // only int column; the rest are strings.
                    tableIpt.Columns.Add("IP", typeof(string));
                    tableIpt.Columns.Add("Port", typeof(int));
                    tableIpt.Columns.Add("Gatename", typeof(string));
                    tableIpt.Columns.Add("Password", typeof(string));
                    tableIpt.Columns.Add("CallId", typeof(string));
                    tableIpt.Columns.Add("ServerId", typeof(string));
                    tableIpt.Columns.Add("User_Name", typeof(string));
                    tableIpt.Columns.Add("User_Password", typeof(string));

                    ds.Tables.Add(tableIpt);

                    DataRow rowIpt = tableIpt.NewRow();
                    rowIpt["IP"] = CommonResources.iptMaster_IP;
                    rowIpt["Port"] = CommonResources.iptMaster_Port;
                    rowIpt["Gatename"] = CommonResources.iptMaster_Gatename;
                    rowIpt["Password"] = CommonResources.iptMaster_Password;
                    rowIpt["CallId"] = CommonResources.iptClient_CallId;
                    rowIpt["ServerId"] = CommonResources.iptServerId;
                    rowIpt["User_Name"] = CommonResources.iptUser_Name;
                    rowIpt["User_Password"] = CommonResources.iptUser_Password;

                    tableIpt.Rows.Add(rowIpt);
                }
                catch { }

                try
                {
                    // AMM IPT
                    DataTable tableIpt = new DataTable("AMM_IPT");
                    tableIpt.Columns.Add("IP", typeof(string));
                    tableIpt.Columns.Add("Port", typeof(int));
                    tableIpt.Columns.Add("Gatename", typeof(string));
                    tableIpt.Columns.Add("Password", typeof(string));
                    tableIpt.Columns.Add("TargetCallId", typeof(string));
                    tableIpt.Columns.Add("SourceCallId", typeof(string));

                    ds.Tables.Add(tableIpt);

                    DataRow rowIpt = tableIpt.NewRow();
                    rowIpt["IP"] = CommonResources.amm_iptMaster_IP;
                    rowIpt["Port"] = CommonResources.amm_iptMaster_Port;
                    rowIpt["Gatename"] = CommonResources.amm_iptMaster_Gatename;
                    rowIpt["Password"] = CommonResources.amm_iptMaster_Password;
                    rowIpt["TargetCallId"] = CommonResources.amm_ipt_TargetCallId;
                    rowIpt["SourceCallId"] = CommonResources.amm_ipt_SourceCallId;

                    tableIpt.Rows.Add(rowIpt);
                }
                catch { }

                // LAN
                try
                {
                    // Holds the CommonResources tcp* values. Port is int and the rest are strings,
                    // matching the casts in readConfig's LAN block.
                    DataTable tableLan = new DataTable("LAN");
                    tableLan.Columns.Add("IP", typeof(string));
                    tableLan.Columns.Add("Port", typeof(int));
                    tableLan.Columns.Add("ServerId", typeof(string));
                    tableLan.Columns.Add("User_Name", typeof(string));
                    tableLan.Columns.Add("User_Password", typeof(string));

                    ds.Tables.Add(tableLan);

                    DataRow rowLan = tableLan.NewRow();
                    rowLan["IP"] = CommonResources.tcpServerIP;
                    rowLan["Port"] = CommonResources.tcpServerPort;
                    rowLan["ServerId"] = CommonResources.tcpServerId;
                    rowLan["User_Name"] = CommonResources.tcpUser_Name;
                    rowLan["User_Password"] = CommonResources.tcpUser_Password;

                    tableLan.Rows.Add(rowLan);
                }
                catch { }

                try
                {
                    // Modem
                    DataTable tableModem = new DataTable("MODEM");
                    tableModem.Columns.Add("Comport", typeof(string));
                    tableModem.Columns.Add("ServerId", typeof(string));
                    tableModem.Columns.Add("User_Name", typeof(string));
                    tableModem.Columns.Add("User_Password", typeof(string));
                    tableModem.Columns.Add("Baudrate", typeof(int));
                    tableModem.Columns.Add("Dialnumber", typeof(string));
                    tableModem.Columns.Add("Initstring", typeof(string));
                    tableModem.Columns.Add("Use_Initstring", typeof(bool));
                    tableModem.Columns.Add("AT_Timeout", typeof(int));
                    tableModem.Columns.Add("Databits", typeof(int));
                    tableModem.Columns.Add("Parity", typeof(string));
                    tableModem.Columns.Add("Flowcontrol", typeof(string));
                    tableModem.Columns.Add("Stopbits", typeof(string));
                    tableModem.Columns.Add("Connect_Delay", typeof(int));
                    tableModem.Columns.Add("Init_Delay", typeof(int));
                    tableModem.Columns.Add("First_Sml_Delay", typeof(int));
                    tableModem.Columns.Add("Tone_Dialing", typeof(bool));

                    ds.Tables.Add(tableModem);

                    DataRow rowModem = tableModem.NewRow();
                    rowModem["Comport"] = CommonResources.modemComPort;
                    rowModem["ServerId"] = CommonResources.modemServerId;
                    rowModem["User_Name"] = CommonResources.modemUser_Name;
                    rowModem["User_Password"] = CommonResources.modemUser_Password;
                    rowModem["Baudrate"] = CommonResources.modemBaudrate;
                    rowModem["Dialnumber"] = CommonResources.modemDialingnumber;
                    rowModem["Initstring"] = CommonResources.modemInitString;
                    // Use_Initstring stores the CommonResources.modemInit flag; the init string
                    // itself goes in Initstring above.
                    rowModem["Use_Initstring"] = CommonResources.modemInit;
                    rowModem["AT_Timeout"] = CommonResources.modemTimeout;
                    rowModem["Databits"] = CommonResources.modemDatabits;
                    rowModem["Parity"] = CommonResources.modemParity;
                    rowModem["Flowcontrol"] = CommonResources.modemFlowcontrol;
                    rowModem["Stopbits"] = CommonResources.modemStopbits;
                    rowModem["Connect_Delay"] = CommonResources.modemConnectDelay;
                    rowModem["Init_Delay"] = CommonResources.modemInitDelay;
                    rowModem["First_Sml_Delay"] = CommonResources.modemFirstSmlDelay;
                    rowModem["Tone_Dialing"] = CommonResources.modemToneDialing;

                    tableModem.Rows.Add(rowModem);
                }
                catch { }

                try
                {
                    // GPRS Offline
                    DataTable tableOffline = new DataTable("Offline");
                    tableOffline.Columns.Add("ServerId", typeof(string));
                    tableOffline.Columns.Add("User_Name", typeof(string));
                    tableOffline.Columns.Add("User_Password", typeof(string));

                    ds.Tables.Add(tableOffline);

                    DataRow rowOffline = tableOffline.NewRow();
                    rowOffline["ServerId"] = CommonResources.offlineServerId;
                    rowOffline["User_Name"] = CommonResources.offlineUsername;
                    rowOffline["User_Password"] = CommonResources.offlinePassword;

                    tableOffline.Rows.Add(rowOffline);

                    // A separate single-column table. readConfig reads it in a try of its own,
                    // apart from Offline.
                    DataTable tableLastCon = new DataTable("LastConnectionVariant");
                    tableLastCon.Columns.Add("Variant", typeof(string));

                    ds.Tables.Add(tableLastCon);

                    DataRow rowLastCon = tableLastCon.NewRow();
                    rowLastCon["Variant"] = CommonResources.LastConnectionVariant;

                    tableLastCon.Rows.Add(rowLastCon);
                }
                catch { }

                try
                {
                    // File-Upload
                    DataTable tableUpload = new DataTable("Upload");
                    // Upload values, all int columns, read back with (int) casts.
                    tableUpload.Columns.Add("WindowSize", typeof(int));
                    tableUpload.Columns.Add("InternMsgDelay", typeof(int));
                    tableUpload.Columns.Add("Retries_Max", typeof(int));
                    tableUpload.Columns.Add("Timeout", typeof(int));

                    ds.Tables.Add(tableUpload);

                    DataRow rowUpload = tableUpload.NewRow();
                    rowUpload["WindowSize"] = CommonResources.fileUpload_windowSize;
                    rowUpload["InternMsgDelay"] = CommonResources.fileUpload_internMsgDelay;
                    rowUpload["Retries_Max"] = CommonResources.fileUpload_retries_max;
                    rowUpload["Timeout"] = CommonResources.fileUpload_timeout;

                    tableUpload.Rows.Add(rowUpload);
                }
                catch { }

                // Writes only when CommonResources.CreateDirectory returns true; otherwise the old
                // files stay.
                if (CommonResources.CreateDirectory(CommonResources.CONFIGURATION_PATH))
                {
                    // Schema first, then data. readConfig requires both files and needs the schema
                    // so int and bool columns come back typed. Without it, ReadXml would infer
                    // every column as string, and each (int) or (bool) cast in readConfig would
                    // throw.
                    ds.WriteXmlSchema(cfgXmlSchema);
                    ds.WriteXml(cfgXml);
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads the settings file into the static CommonResources fields. Each group is looked up
        /// by table name, and only its first row is used. A column is applied only if the schema
        /// defines it, so a file written before that column existed still loads and leaves that
        /// field at its current value.
        /// </summary>
        public static void readConfig()
        {
            try
            {
                if (DoNotReadConfig == true)
                {
                    return;
                }

                DataSet ds = new DataSet();

                // If either file is missing, no field changes, and every setting keeps whatever
                // value it already holds.
                if (File.Exists(cfgXmlSchema) && File.Exists(cfgXml))
                {
                    ds.ReadXmlSchema(cfgXmlSchema);
                    ds.ReadXml(cfgXml);

                    // Each group has its own try. If the table is missing, ds.Tables returns null
                    // and the Rows access throws; if it has no rows, Rows[0] throws. Either way
                    // that group is skipped. A cast that fails partway stops the group there, so
                    // fields before it are already set and those after it are not.
                    try
                    {
                        DataTable tableSettings = ds.Tables["Miscelleous"];
                        DataRow rowSettings = tableSettings.Rows[0];

                        // Example: if NotifyByConnectionLost held DBNull, ClearDJAfterConnected
                        // and DeviceTypeSelectionMode are already applied. The bool cast on
                        // NotifyByConnectionLost then throws, and the five settings after it keep
                        // their current values.
                        if (rowSettings.Table.Columns.Contains("ClearDJAfterConnected"))
                        {
                            CommonResources.clearDJsAfterConnected = (bool)rowSettings["ClearDJAfterConnected"];
                        }

                        if (rowSettings.Table.Columns.Contains("DeviceTypeSelectionMode"))
                        {
                            // Cast straight from the stored int to the enum. Any int is accepted,
                            // including one with no named member.
                            CommonResources.deviceTypeSelectionMode = (eDeviceTypeSelectionMode)rowSettings["DeviceTypeSelectionMode"];
                        }

                        if (rowSettings.Table.Columns.Contains("NotifyByConnectionLost"))
                        {
                            CommonResources.NotifyByConnectionLost = (Boolean)rowSettings["NotifyByConnectionLost"];
                        }

                        if (rowSettings.Table.Columns.Contains("MUCPasswordIsPlainText"))
                        {
                            CommonResources.MUCPasswordIsPlainText = (Boolean)rowSettings["MUCPasswordIsPlainText"];
                        }

                        if (rowSettings.Table.Columns.Contains("SaveMUCAccessData"))
                        {
                            CommonResources.SaveMUCAccessData = (Boolean)rowSettings["SaveMUCAccessData"];
                        }

                        if (rowSettings.Table.Columns.Contains("BroadcastFilterText"))
                        {
                            // These three string settings use a direct cast instead of ToString. A
                            // DBNull value here therefore throws and stops the group, while the
                            // ToString reads elsewhere turn DBNull into an empty string.
                            CommonResources.BroadcastFilterText = (string)rowSettings["BroadcastFilterText"];
                        }

                        if (rowSettings.Table.Columns.Contains("CentralConfigPath"))
                        {
                            CommonResources.CentralConfigPath = (String)rowSettings["CentralConfigPath"];
                        }

                        if (rowSettings.Table.Columns.Contains("CentralConfigSelectedIPTID"))
                        {
                            CommonResources.CentralConfigSelectedIPTID = (String)rowSettings["CentralConfigSelectedIPTID"];
                        }
                    }
                    catch { }

                    try
                    {
                        DataTable tableLanguage = ds.Tables["Language"];
                        DataRow rowLanguage = tableLanguage.Rows[0];

                        if (rowLanguage.Table.Columns.Contains("LanguageId"))
                        {
                            // save the last choosen Language-Version
                            CommonResources.CurrentLanguageID = rowLanguage["LanguageId"].ToString();
                        }
                    }
                    catch { }

                    try
                    {
                        // Both values use int casts, so a DBNull in All also leaves Factor unread.
                        DataTable tableTimeout = ds.Tables["Timeout"];
                        DataRow rowTimeout = tableTimeout.Rows[0];

                        if (rowTimeout.Table.Columns.Contains("All"))
                        {
                            CommonResources.Timeout_All = (int)rowTimeout["All"];
                        }

                        if (rowTimeout.Table.Columns.Contains("Factor"))
                        {
                            CommonResources.Timeout_Factor = (int)rowTimeout["Factor"];
                        }
                    }
                    catch { }

                    try
                    {
                        // Read order here differs from the save order. That does not matter,
                        // because each column is found by name.
                        DataTable tableIpt = ds.Tables["IPT"];
                        DataRow rowIpt = tableIpt.Rows[0];
                        if (rowIpt.Table.Columns.Contains("IP"))
                        {
                            CommonResources.iptMaster_IP = rowIpt["IP"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("Port"))
                        {
                            // Port is the one typed value in this group. The string columns go
                            // through ToString, so a missing value becomes an empty string rather
                            // than stopping the group.
                            CommonResources.iptMaster_Port = (int)rowIpt["Port"];
                        }
                        if (rowIpt.Table.Columns.Contains("Gatename"))
                        {
                            CommonResources.iptMaster_Gatename = rowIpt["Gatename"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("Password"))
                        {
                            CommonResources.iptMaster_Password = rowIpt["Password"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("ServerId"))
                        {
                            CommonResources.iptServerId = rowIpt["ServerId"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("CallId"))
                        {
                            CommonResources.iptClient_CallId = rowIpt["CallId"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("User_Name"))
                        {
                            CommonResources.iptUser_Name = rowIpt["User_Name"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("User_Password"))
                        {
                            CommonResources.iptUser_Password = rowIpt["User_Password"].ToString();
                        }
                    }
                    catch { }
                    
                    try
                    {
                        // Same shape as the IPT block, but fills the amm_* fields from the AMM_IPT
                        // table. The local names repeat, because each try block has its own scope.
                        DataTable tableIpt = ds.Tables["AMM_IPT"];
                        DataRow rowIpt = tableIpt.Rows[0];
                        if (rowIpt.Table.Columns.Contains("IP"))
                        {
                            CommonResources.amm_iptMaster_IP = rowIpt["IP"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("Port"))
                        {
                            CommonResources.amm_iptMaster_Port = (int)rowIpt["Port"];
                        }
                        if (rowIpt.Table.Columns.Contains("Gatename"))
                        {
                            CommonResources.amm_iptMaster_Gatename = rowIpt["Gatename"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("Password"))
                        {
                            CommonResources.amm_iptMaster_Password = rowIpt["Password"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("TargetCallId"))
                        {
                            CommonResources.amm_ipt_TargetCallId = rowIpt["TargetCallId"].ToString();
                        }
                        if (rowIpt.Table.Columns.Contains("SourceCallId"))
                        {
                            CommonResources.amm_ipt_SourceCallId = rowIpt["SourceCallId"].ToString();
                        }
                    }
                    catch { }

                    try
                    {
                        // Port is the only cast in this group; a failure there leaves ServerId and
                        // both user fields unread.
                        DataTable tableLan = ds.Tables["LAN"];
                        DataRow rowLan = tableLan.Rows[0];
                        if (rowLan.Table.Columns.Contains("IP"))
                        {
                            CommonResources.tcpServerIP = rowLan["IP"].ToString();
                        }
                        if (rowLan.Table.Columns.Contains("Port"))
                        {
                            CommonResources.tcpServerPort = (int)rowLan["Port"];
                        }
                        if (rowLan.Table.Columns.Contains("ServerId"))
                        {
                            CommonResources.tcpServerId = rowLan["ServerId"].ToString();
                        }
                        if (rowLan.Table.Columns.Contains("User_Name"))
                        {
                            CommonResources.tcpUser_Name = rowLan["User_Name"].ToString();
                        }
                        if (rowLan.Table.Columns.Contains("User_Password"))
                        {
                            CommonResources.tcpUser_Password = rowLan["User_Password"].ToString();
                        }
                    }
                    catch { }

                    try
                    {
                        // Columns are read in the order they were written. A failing int or bool
                        // cast stops the remaining modem fields from loading.
                        DataTable tableModem = ds.Tables["MODEM"];
                        DataRow rowModem = tableModem.Rows[0];
                        if (rowModem.Table.Columns.Contains("Comport"))
                        {
                            CommonResources.modemComPort = rowModem["Comport"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("ServerId"))
                        {
                            CommonResources.modemServerId = rowModem["ServerId"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("User_Name"))
                        {
                            CommonResources.modemUser_Name = rowModem["User_Name"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("User_Password"))
                        {
                            CommonResources.modemUser_Password = rowModem["User_Password"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Baudrate"))
                        {
                            CommonResources.modemBaudrate = (int)rowModem["Baudrate"];
                        }
                        if (rowModem.Table.Columns.Contains("Dialnumber"))
                        {
                            CommonResources.modemDialingnumber = rowModem["Dialnumber"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Initstring"))
                        {
                            CommonResources.modemInitString = rowModem["Initstring"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Use_Initstring"))
                        {
                            // Use_Initstring fills the modemInit flag; the string itself comes
                            // from Initstring.
                            CommonResources.modemInit = (Boolean)rowModem["Use_Initstring"];
                        }
                        if (rowModem.Table.Columns.Contains("AT_Timeout"))
                        {
                            CommonResources.modemTimeout = (int)rowModem["AT_Timeout"];
                        }
                        if (rowModem.Table.Columns.Contains("Databits"))
                        {
                            CommonResources.modemDatabits = (int)rowModem["Databits"];
                        }
                        if (rowModem.Table.Columns.Contains("Parity"))
                        {
                            CommonResources.modemParity = rowModem["Parity"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Flowcontrol"))
                        {
                            CommonResources.modemFlowcontrol = rowModem["Flowcontrol"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Stopbits"))
                        {
                            CommonResources.modemStopbits = rowModem["Stopbits"].ToString();
                        }
                        if (rowModem.Table.Columns.Contains("Connect_Delay"))
                        {
                            CommonResources.modemConnectDelay = (int)rowModem["Connect_Delay"];
                        }
                        if (rowModem.Table.Columns.Contains("Init_Delay"))
                        {
                            CommonResources.modemInitDelay = (int)rowModem["Init_Delay"];
                        }
                        if (rowModem.Table.Columns.Contains("First_Sml_Delay"))
                        {
                            CommonResources.modemFirstSmlDelay = (int)rowModem["First_Sml_Delay"];
                        }
                        if (rowModem.Table.Columns.Contains("Tone_Dialing"))
                        {
                            CommonResources.modemToneDialing = (Boolean)rowModem["Tone_Dialing"];
                        }
                    }
                    catch { }

                    try
                    {
                        // Offline and LastConnectionVariant are read in separate try blocks. A
                        // missing Offline table therefore does not stop the last connection
                        // variant from loading, even though on save the two are built together.
                        DataTable tableOffline = ds.Tables["Offline"];
                        DataRow rowOffline = tableOffline.Rows[0];
                        if (rowOffline.Table.Columns.Contains("ServerId"))
                        {
                            CommonResources.offlineServerId = rowOffline["ServerId"].ToString();
                        }
                        if (rowOffline.Table.Columns.Contains("User_Name"))
                        {
                            CommonResources.offlineUsername = rowOffline["User_Name"].ToString();
                        }
                        if (rowOffline.Table.Columns.Contains("User_Password"))
                        {
                            CommonResources.offlinePassword = rowOffline["User_Password"].ToString();
                        }
                    }
                    catch { }

                    try
                    {
                        DataTable tableLastCon = ds.Tables["LastConnectionVariant"];
                        DataRow rowLastCon = tableLastCon.Rows[0];
                        if (rowLastCon.Table.Columns.Contains("Variant"))
                        {
                            CommonResources.LastConnectionVariant = rowLastCon["Variant"].ToString();
                        }
                    }
                    catch { }

                    try
                    {
                        // Last group. All four values use int casts, so each needs the typed
                        // column from the schema file.
                        DataTable tableUpload = ds.Tables["Upload"];
                        DataRow rowUpload = tableUpload.Rows[0];
                        if (rowUpload.Table.Columns.Contains("WindowSize"))
                        {
                            CommonResources.fileUpload_windowSize = (int)rowUpload["WindowSize"];
                        }
                        if (rowUpload.Table.Columns.Contains("InternMsgDelay"))
                        {
                            CommonResources.fileUpload_internMsgDelay = (int)rowUpload["InternMsgDelay"];
                        }
                        if (rowUpload.Table.Columns.Contains("Retries_Max"))
                        {
                            CommonResources.fileUpload_retries_max = (int)rowUpload["Retries_Max"];
                        }
                        if (rowUpload.Table.Columns.Contains("Timeout"))
                        {
                            CommonResources.fileUpload_timeout = (int)rowUpload["Timeout"];
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
