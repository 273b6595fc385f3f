/*
 * Loads the communication unit's user settings from the exe's own configuration file and exposes
 * them as text. On first use of the class, the constructor finds this class's section in the
 * userSettings group and copies each element whose name matches a declared property over its
 * default. Every property is a read-only string getter over the base indexer, so each consumer
 * parses its own value, for example "9600" into a number or "True" into a bool. The single
 * instance built on first use is shared through Default, and none of the shown members can change
 * a value.
 */
using System.Configuration;

namespace CommunicationUnit.Properties
{
    /// <summary>
    /// User-scoped settings of the communication unit, kept as text and parsed where they are
    /// used. ConfigureCommand rewrites them in the userSettings section of the exe's
    /// configuration. The device defaults to a LAN link to this machine.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the given instance as synchronized and returns that same object, so
        /// the cast back to Settings holds; the field is built once, when the class is first
        /// touched.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Puts the values of the exe's userSettings, where ConfigureCommand stores them, over the
        /// defaults: Mono's settings provider reads only the defaults and the user.config files. The
        /// text is trimmed, as Mono saves an empty value with the indentation inside it.
        /// </summary>
        private Settings()
        {
            // ConfigurationUserLevel.None opens the exe's own .config rather than a user.config;
            // without a userSettings group, group is null and every setting keeps its default.
            var group = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).SectionGroups["userSettings"];
            // The section is looked up by this class's full name; if it is absent or is not a
            // ClientSettingsSection, the as cast yields null and the defaults stay in place.
            var section = group == null ? null : group.Sections["CommunicationUnit.Properties.Settings"] as ClientSettingsSection;
            if (section != null)
            {
                foreach (SettingElement element in section.Settings)
                {
                    // Only names that match a declared property are copied, because assigning an
                    // unknown name through the indexer would throw; other elements in the file are
                    // skipped.
                    if (Properties[element.Name] != null)
                    {
                        // ValueXml holds the stored value as an XML element, and InnerText takes
                        // only its text, so a value saved as a line break plus spaces becomes the
                        // empty string.
                        this[element.Name] = element.Value.ValueXml.InnerText.Trim();
                    }
                }
            }
        }

        /// <summary>
        /// The one shared instance; the shown code builds no other Settings object.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public string BaudRate
        {
            get { return (string)this["BaudRate"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5000")]
        public string ReadTimeout
        {
            get { return (string)this["ReadTimeout"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public string ReadInterval
        {
            get { return (string)this["ReadInterval"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public string DataBits
        {
            get { return (string)this["DataBits"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public string ConnectionTimeout
        {
            get { return (string)this["ConnectionTimeout"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public string CommunicationDelay
        {
            get { return (string)this["CommunicationDelay"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("26862")]
        public string IPTMasterPort
        {
            get { return (string)this["IPTMasterPort"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8000")]
        public string LANServerPort
        {
            get { return (string)this["LANServerPort"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public string ModemResetTimeout
        {
            get { return (string)this["ModemResetTimeout"]; }
        }

        /// <summary>
        /// Flags are stored as "True" or "False", the text that bool.Parse accepts.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public string AutoTransferParameters
        {
            get { return (string)this["AutoTransferParameters"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public string CheckInputData
        {
            get { return (string)this["CheckInputData"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string SendResetOnStart
        {
            get { return (string)this["SendResetOnStart"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string LANUseSSL
        {
            get { return (string)this["LANUseSSL"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string LANPing
        {
            get { return (string)this["LANPing"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public string ModemResetAfterDisconnect
        {
            get { return (string)this["ModemResetAfterDisconnect"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public string LogEnabled
        {
            get { return (string)this["LogEnabled"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public string AbortOnConnectionFailed
        {
            get { return (string)this["AbortOnConnectionFailed"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public string Parity
        {
            get { return (string)this["Parity"]; }
        }

        /// <summary>
        /// LANServerIP and LANServerPort form the endpoint of the default LAN link.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string LANServerIP
        {
            get { return (string)this["LANServerIP"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("COM1")]
        public string SerialPort
        {
            get { return (string)this["SerialPort"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DeviceAddress
        {
            get { return (string)this["DeviceAddress"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
        }

        /// <summary>
        /// DriverFactory reads this value to choose the IDriver implementation; the default "LAN"
        /// goes with the LAN server settings.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("LAN")]
        public string CommunicationType
        {
            get { return (string)this["CommunicationType"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ModemDialNumber
        {
            get { return (string)this["ModemDialNumber"]; }
        }

        /// <summary>
        /// ModemInitString, ModemConnectString and ModemResetString hold Hayes AT commands:
        /// attention, dial and reset.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("AT")]
        public string ModemInitString
        {
            get { return (string)this["ModemInitString"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ATD")]
        public string ModemConnectString
        {
            get { return (string)this["ModemConnectString"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ATZ")]
        public string ModemResetString
        {
            get { return (string)this["ModemResetString"]; }
        }

        /// <summary>
        /// The IPT master endpoint is IPTMasterIP with IPTMasterPort, and it defaults to loopback
        /// like the LAN server. The IPT user name, password and dial number that follow all default
        /// to empty.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPTMasterIP
        {
            get { return (string)this["IPTMasterIP"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IPTUserName
        {
            get { return (string)this["IPTUserName"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IPTPassword
        {
            get { return (string)this["IPTPassword"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IPTDialNumber
        {
            get { return (string)this["IPTDialNumber"]; }
        }
    }
}
