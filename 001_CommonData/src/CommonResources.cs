using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace CommonData
{
    /// <summary>
    /// Settings and helpers shared by the whole process. Configuration saves and reads the settings
    /// in config.xml; the drivers and handlers read them when they connect.
    /// </summary>
    public static class CommonResources
    {
        /// <summary>
        /// Folder of config.xml and broadcast.xml, beside the program unless a caller sets it
        /// before Configuration is first used.
        /// </summary>
        public static string CONFIGURATION_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration");

        public static string CurrentLanguageID = "DE";
        public static string broadcastTimestamp = "";
        public static eConnectionSource CurrentConnectionSource = eConnectionSource.UNKNOWN;

        // Miscelleous
        public static bool clearDJsAfterConnected = false;
        public static eDeviceTypeSelectionMode deviceTypeSelectionMode = eDeviceTypeSelectionMode.AUTO;
        public static bool NotifyByConnectionLost = true;
        public static bool MUCPasswordIsPlainText = false;
        public static bool SaveMUCAccessData = false;
        public static string BroadcastFilterText = "";
        public static string CentralConfigPath = "";
        public static string CentralConfigSelectedIPTID = "";
        public static string LastConnectionVariant = "";

        // Timeout
        public static int Timeout_All = 30000;
        public static int Timeout_Factor = 1;

        // File upload
        public static int fileUpload_windowSize = 1;
        public static int fileUpload_internMsgDelay = 0;
        public static int fileUpload_retries_max = 3;
        public static int fileUpload_timeout = 10000;

        // IPT
        public static string iptMaster_IP = "127.0.0.1";
        public static int iptMaster_Port = 26862;
        public static string iptMaster_Gatename = "";
        public static string iptMaster_Password = "";
        public static string iptClient_CallId = "";
        public static string iptServerId = "";
        public static string iptUser_Name = "";
        public static string iptUser_Password = "";

        // IPT of the AMM simulation
        public static string amm_iptMaster_IP = "127.0.0.1";
        public static int amm_iptMaster_Port = 26862;
        public static string amm_iptMaster_Gatename = "";
        public static string amm_iptMaster_Password = "";
        public static string amm_ipt_TargetCallId = "";
        public static string amm_ipt_SourceCallId = "";

        // LAN
        public static string tcpServerIP = "127.0.0.1";
        public static int tcpServerPort = 7259;
        public static string tcpServerId = "";
        public static string tcpUser_Name = "";
        public static string tcpUser_Password = "";

        // Modem
        public static string modemComPort = "COM1";
        public static string modemServerId = "";
        public static string modemUser_Name = "";
        public static string modemUser_Password = "";
        public static int modemBaudrate = 9600;
        public static string modemDialingnumber = "";
        public static string modemInitString = "ATZ";
        public static bool modemInit = false;
        public static int modemTimeout = 60000;
        public static int modemDatabits = 8;
        public static string modemParity = "None";
        public static string modemFlowcontrol = "None";
        public static string modemStopbits = "One";
        public static int modemConnectDelay = 500;
        public static int modemInitDelay = 1000;
        public static int modemFirstSmlDelay = 0;
        public static bool modemToneDialing = true;

        // Offline
        public static string offlineServerId = "";
        public static string offlineUsername = "";
        public static string offlinePassword = "";

        /// <summary>
        /// Makes sure the folder exists; false when it cannot be made.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when the text, less a "0x" prefix and "." separators, is made of hex digits only.
        /// </summary>
        public static bool isAHexNumber(string str)
        {
            if (str == null)
                return false;
            str = str.Replace(".", "").Replace("0x", "");
            return str.Length > 0 && str.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// The hardware address that belongs to an IP address: a local adapter's own, else the
        /// one in the system's neighbour table; null when neither knows it. With separated, the
        /// bytes are joined by '-'.
        /// </summary>
        public static string MACAddress(string ip, bool separated)
        {
            try
            {
                IPAddress address = IPAddress.Parse(ip);
                byte[] mac = null;
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)))
                        mac = nic.GetPhysicalAddress().GetAddressBytes();
                }
                if (mac == null && File.Exists("/proc/net/arp"))
                {
                    foreach (string line in File.ReadAllLines("/proc/net/arp").Skip(1))
                    {
                        string[] cols = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (cols.Length > 3 && cols[0] == ip)
                            mac = cols[3].Split(':').Select(b => Convert.ToByte(b, 16)).ToArray();
                    }
                }
                if (mac == null)
                    return null;
                return string.Join(separated ? "-" : "", mac.Select(b => b.ToString("X2")));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A value under HKEY_LOCAL_MACHINE as text, or null when the key or value is absent.
        /// </summary>
        public static string getLMRegistryKey(string subKey, string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? null : value.ToString();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
