/*
 * Applies configuration changes while the object is being constructed. The argument list is parsed
 * into a name/value dictionary. Each setting name the constructor knows is, when present,
 * validated, logged with its old and new value, and written through the static changeConfigValue
 * to both the application's config file and the in-memory Settings.Default. Names are visited in a
 * fixed order and each value is saved as soon as it passes, so a failing value throws after the
 * earlier ones are already stored. Keys the constructor does not know are never looked at.
 * ExpectedAnswer returns a new OkAnswer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.IO.Ports;
using CommunicationUnit.Properties;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Команда конфигурирования параметров работы коммуникационного узла
    /// </summary>
    public class ConfigureCommand : Command
    {
        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="data">Описание параметров конфигурирования</param>
        public ConfigureCommand(List<string> data)
        {
            // data[0] must equal "--configure" exactly (ordinal, case-sensitive). This check sits
            // outside the try, so an empty list fails in the List indexer with
            // ArgumentOutOfRangeException instead of the ArgumentException here.
            if (data[0] != "--configure")
            {
                throw new ArgumentException("Unexpected command string.");
            }

            // The catch at the end translates only IndexOutOfRangeException; the
            // ArgumentExceptions thrown for invalid values, and every other exception, leave the
            // constructor as they are.
            try
            {
                // The whole list, including the "--configure" token at index 0, is handed to
                // ParseArguments; the checks below then look each setting up by its exact name
                // with ContainsKey.
                Dictionary<string, string> arguments = CommandCommon.ParseArguments(data);
                // intValue, boolValue and ipValue serve only as out targets of the TryParse
                // checks. The value written is always the raw argument string, so BaudRate "09600"
                // is saved as "09600", not "9600".
                int intValue = 0;
                bool boolValue = false;
                IPAddress ipValue = IPAddress.None;
                // SerialPort is accepted as any string; nothing here checks that such a port
                // exists.
                if (arguments.ContainsKey("SerialPort"))
                {
                    // Logging reads Settings.Default before changeConfigValue runs, so the message
                    // shows the previous value. The same log-then-save order is kept in every
                    // branch; swapping the two calls would print the new value as both old and new
                    // once the setting is found.
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "SerialPort",
                        Settings.Default.SerialPort,
                        arguments["SerialPort"]);
                    // changeConfigValue is public and static, so this same write path can also be
                    // used without constructing a command.
                    changeConfigValue("SerialPort", arguments["SerialPort"]);
                }

                // BaudRate must parse as a 32-bit integer: "9600" passes, while "9600 bps" or an
                // empty value throws ArgumentException, and no setting after this one in the order
                // is processed.
                if (arguments.ContainsKey("BaudRate"))
                {
                    if (int.TryParse(arguments["BaudRate"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "BaudRate",
                            Settings.Default.BaudRate,
                            arguments["BaudRate"]);
                        changeConfigValue("BaudRate", arguments["BaudRate"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter BaudRate");
                    }
                }
                // DeviceAddress is stored verbatim; its format is not checked here.
                if (arguments.ContainsKey("DeviceAddress"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "DeviceAddress",
                        Settings.Default.DeviceAddress,
                        arguments["DeviceAddress"]);
                    changeConfigValue("DeviceAddress", arguments["DeviceAddress"]);
                }

                if (arguments.ContainsKey("Password"))
                {
                    // Password is logged by name only, so neither the old nor the new value
                    // reaches the log; IPTPassword is the only other setting handled this way.
                    Logger.Log.InfoFormat("Application setting {0} changed.",
                        "Password");
                    changeConfigValue("Password", arguments["Password"]);
                }

                // ReadTimeout uses the same integer-only rule as BaudRate; signed text such as
                // "-1" also parses and is stored.
                if (arguments.ContainsKey("ReadTimeout"))
                {
                    if (int.TryParse(arguments["ReadTimeout"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "ReadTimeout",
                            Settings.Default.ReadTimeout,
                            arguments["ReadTimeout"]);
                        changeConfigValue("ReadTimeout", arguments["ReadTimeout"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter ReadTimeout");
                    }
                }

                // ReadInterval is checked for integer syntax only, so "0" is accepted like any
                // other integer.
                if (arguments.ContainsKey("ReadInterval"))
                {
                    if (int.TryParse(arguments["ReadInterval"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "ReadInterval",
                            Settings.Default.ReadInterval,
                            arguments["ReadInterval"]);
                        changeConfigValue("ReadInterval", arguments["ReadInterval"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter ReadInterval");
                    }
                }

                // AutoTransferParameters is the first of the boolean settings; the same check
                // applies to every later boolean.
                if (arguments.ContainsKey("AutoTransferParameters"))
                {
                    // bool.TryParse accepts "True" or "False" in any letter case, with surrounding
                    // white space allowed; "true" passes, while "1", "yes" or "on" throw
                    // ArgumentException.
                    if (bool.TryParse(arguments["AutoTransferParameters"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "AutoTransferParameters",
                        Settings.Default.AutoTransferParameters,
                        arguments["AutoTransferParameters"]);
                        changeConfigValue("AutoTransferParameters", arguments["AutoTransferParameters"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter AutoTransferParameters");
                    }
                }

                // CheckInputData follows the same boolean rule as AutoTransferParameters.
                if (arguments.ContainsKey("CheckInputData"))
                {
                    if (bool.TryParse(arguments["CheckInputData"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "CheckInputData",
                        Settings.Default.CheckInputData,
                        arguments["CheckInputData"]);
                        changeConfigValue("CheckInputData", arguments["CheckInputData"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter CheckInputData");
                    }
                }

                // SendResetOnStart is another boolean; its stored text keeps the caller's casing,
                // e.g. "TRUE".
                if (arguments.ContainsKey("SendResetOnStart"))
                {
                    if (bool.TryParse(arguments["SendResetOnStart"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "SendResetOnStart",
                            Settings.Default.SendResetOnStart,
                            arguments["SendResetOnStart"]);
                        changeConfigValue("SendResetOnStart", arguments["SendResetOnStart"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter SendResetOnStart");
                    }
                }
                // DataBits is validated only as an integer, so any integer text, e.g. "8" or
                // "100", is stored.
                if (arguments.ContainsKey("DataBits"))
                {
                    if (int.TryParse(arguments["DataBits"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "DataBits",
                            Settings.Default.DataBits,
                            arguments["DataBits"]);
                        changeConfigValue("DataBits", arguments["DataBits"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter DataBits");
                    }
                }

                if (arguments.ContainsKey("Parity"))
                {
                    Parity parity = Parity.None;
                    // Enum.TryParse here is case-sensitive and also accepts numeric text. "Even"
                    // and "2" both yield Parity.Even and pass, and "even" fails to parse. "7"
                    // parses but is rejected by Enum.IsDefined, because Parity has no member with
                    // that value. The raw text is stored, so "2" is saved as "2".
                    if (Enum.TryParse<Parity>(arguments["Parity"], out parity) && Enum.IsDefined(typeof(Parity), parity))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "Parity",
                            Settings.Default.Parity,
                            arguments["Parity"]);
                        changeConfigValue("Parity", arguments["Parity"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter Parity");
                    }
                }

                // ModemDialNumber, like the other modem strings further down, is stored without
                // any format check.
                if (arguments.ContainsKey("ModemDialNumber"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "ModemDialNumber",
                            Settings.Default.ModemDialNumber,
                            arguments["ModemDialNumber"]);
                    changeConfigValue("ModemDialNumber", arguments["ModemDialNumber"]);
                }

                // CommunicationType is free text here; it is not compared against any list of
                // known types.
                if (arguments.ContainsKey("CommunicationType"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "CommunicationType",
                            Settings.Default.CommunicationType,
                            arguments["CommunicationType"]);
                    changeConfigValue("CommunicationType", arguments["CommunicationType"]);
                }

                // ConnectionTimeout: integer text only, as for ReadTimeout.
                if (arguments.ContainsKey("ConnectionTimeout"))
                {
                    if (int.TryParse(arguments["ConnectionTimeout"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "ConnectionTimeout",
                            Settings.Default.ConnectionTimeout,
                            arguments["ConnectionTimeout"]);
                        changeConfigValue("ConnectionTimeout", arguments["ConnectionTimeout"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter ConnectionTimeout");
                    }
                }
                // CommunicationDelay: integer text only.
                if (arguments.ContainsKey("CommunicationDelay"))
                {
                    if (int.TryParse(arguments["CommunicationDelay"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "CommunicationDelay",
                            Settings.Default.CommunicationDelay,
                            arguments["CommunicationDelay"]);
                        changeConfigValue("CommunicationDelay", arguments["CommunicationDelay"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter CommunicationDelay");
                    }
                }
                // IPTMasterIP is not parsed as an IP address, unlike LANServerIP below, so a host
                // name or any other text is stored as given.
                if (arguments.ContainsKey("IPTMasterIP"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                            "IPTMasterIP",
                            Settings.Default.IPTMasterIP,
                            arguments["IPTMasterIP"]);
                    changeConfigValue("IPTMasterIP", arguments["IPTMasterIP"]);
                }
                // IPTMasterPort needs integer text only; a value outside the TCP port range, such
                // as "70000", still passes this check.
                if (arguments.ContainsKey("IPTMasterPort"))
                {
                    if (int.TryParse(arguments["IPTMasterPort"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "IPTMasterPort",
                        Settings.Default.IPTMasterPort,
                        arguments["IPTMasterPort"]);
                        changeConfigValue("IPTMasterPort", arguments["IPTMasterPort"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter IPTMasterPort");
                    }
                }
                // IPTUserName is stored verbatim and, unlike IPTPassword, is logged with old and
                // new values.
                if (arguments.ContainsKey("IPTUserName"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "IPTUserName",
                        Settings.Default.IPTUserName,
                        arguments["IPTUserName"]);
                    changeConfigValue("IPTUserName", arguments["IPTUserName"]);
                }
                if (arguments.ContainsKey("IPTPassword"))
                {
                    // As with Password, only the setting name is logged.
                    Logger.Log.InfoFormat("Application setting {0} changed.",
                        "IPTPassword");
                    changeConfigValue("IPTPassword", arguments["IPTPassword"]);
                }
                // IPTDialNumber is stored verbatim.
                if (arguments.ContainsKey("IPTDialNumber"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "IPTDialNumber",
                        Settings.Default.IPTDialNumber,
                        arguments["IPTDialNumber"]);
                    changeConfigValue("IPTDialNumber", arguments["IPTDialNumber"]);
                }
                if (arguments.ContainsKey("LANServerIP"))
                {
                    // IPAddress.TryParse accepts IPv4 or IPv6 literal text; a host name fails and
                    // throws ArgumentException. ipValue is discarded and the original text is
                    // saved.
                    if (IPAddress.TryParse(arguments["LANServerIP"], out ipValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "LANServerIP",
                        Settings.Default.LANServerIP,
                        arguments["LANServerIP"]);
                        changeConfigValue("LANServerIP", arguments["LANServerIP"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter LANServerIP");
                    }
                }
                // LANServerPort: integer text only, as for IPTMasterPort.
                if (arguments.ContainsKey("LANServerPort"))
                {
                    if (int.TryParse(arguments["LANServerPort"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "LANServerPort",
                        Settings.Default.LANServerPort,
                        arguments["LANServerPort"]);
                        changeConfigValue("LANServerPort", arguments["LANServerPort"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter LANServerPort");
                    }
                }
                // LANUseSSL and LANPing below follow the boolean rule described for
                // AutoTransferParameters.
                if (arguments.ContainsKey("LANUseSSL"))
                {
                    if (bool.TryParse(arguments["LANUseSSL"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "LANUseSSL",
                        Settings.Default.LANUseSSL,
                        arguments["LANUseSSL"]);
                        changeConfigValue("LANUseSSL", arguments["LANUseSSL"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter LANUseSSL");
                    }
                }
                if (arguments.ContainsKey("LANPing"))
                {
                    if (bool.TryParse(arguments["LANPing"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "LANPing",
                        Settings.Default.LANPing,
                        arguments["LANPing"]);
                        changeConfigValue("LANPing", arguments["LANPing"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter LANPing");
                    }
                }
                // ModemInitString, ModemConnectString and ModemResetString are free strings stored
                // verbatim.
                if (arguments.ContainsKey("ModemInitString"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "ModemInitString",
                        Settings.Default.ModemInitString,
                        arguments["ModemInitString"]);
                    changeConfigValue("ModemInitString", arguments["ModemInitString"]);
                }
                if (arguments.ContainsKey("ModemConnectString"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "ModemConnectString",
                        Settings.Default.ModemConnectString,
                        arguments["ModemConnectString"]);
                    changeConfigValue("ModemConnectString", arguments["ModemConnectString"]);
                }
                // ModemResetAfterDisconnect: boolean text only.
                if (arguments.ContainsKey("ModemResetAfterDisconnect"))
                {
                    if (bool.TryParse(arguments["ModemResetAfterDisconnect"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "ModemResetAfterDisconnect",
                        Settings.Default.ModemResetAfterDisconnect,
                        arguments["ModemResetAfterDisconnect"]);
                        changeConfigValue("ModemResetAfterDisconnect", arguments["ModemResetAfterDisconnect"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter ModemResetAfterDisconnect");
                    }
                }
                if (arguments.ContainsKey("ModemResetString"))
                {
                    Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "ModemResetString",
                        Settings.Default.ModemResetString,
                        arguments["ModemResetString"]);
                    changeConfigValue("ModemResetString", arguments["ModemResetString"]);
                }
                // ModemResetTimeout: integer text only.
                if (arguments.ContainsKey("ModemResetTimeout"))
                {
                    if (int.TryParse(arguments["ModemResetTimeout"], out intValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "ModemResetTimeout",
                        Settings.Default.ModemResetTimeout,
                        arguments["ModemResetTimeout"]);
                        changeConfigValue("ModemResetTimeout", arguments["ModemResetTimeout"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter ModemResetTimeout");
                    }
                }

                // LogEnabled is stored like any other boolean; its own change message is passed to
                // Logger.Log.InfoFormat before the new value is saved.
                if (arguments.ContainsKey("LogEnabled"))
                {
                    if (bool.TryParse(arguments["LogEnabled"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "LogEnabled",
                        Settings.Default.LogEnabled,
                        arguments["LogEnabled"]);
                        changeConfigValue("LogEnabled", arguments["LogEnabled"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter LogEnabled");
                    }
                }
                // AbortOnConnectionFailed is last in the order, so it is stored only if every
                // earlier present value passed.
                if (arguments.ContainsKey("AbortOnConnectionFailed"))
                {
                    if (bool.TryParse(arguments["AbortOnConnectionFailed"], out boolValue))
                    {
                        Logger.Log.InfoFormat("Application setting {0} changed from {1} to {2}.",
                        "AbortOnConnectionFailed",
                        Settings.Default.AbortOnConnectionFailed,
                        arguments["AbortOnConnectionFailed"]);
                        changeConfigValue("AbortOnConnectionFailed", arguments["AbortOnConnectionFailed"]);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value of the parameter AbortOnConnectionFailed");
                    }
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                // Rethrown as ArgumentException with a fixed message and without the original as
                // InnerException, so callers see one exception type for a missing value and for a
                // rejected one.
                throw new ArgumentException("Value for parameter is not specified.");
            }
        }

        /// <summary>
        /// Изменение значения пользовательского параметра в конфигурационном файле приложения.
        /// </summary>
        public static void changeConfigValue(string name, string value)
        {
            // ConfigurationUserLevel.None opens the application's own .config file rather than a
            // per-user file, even though the setting sits in the userSettings group.
            System.Configuration.Configuration apconfig =
            ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Expects a userSettings group holding a section named
            // "CommunicationUnit.Properties.Settings" of type ClientSettingsSection; the 'as' cast
            // yields null for any other section type.
            ConfigurationSectionGroup sectiongroup = apconfig.SectionGroups["userSettings"];
            ClientSettingsSection section =
            sectiongroup.Sections["CommunicationUnit.Properties.Settings"] as ClientSettingsSection;
            SettingElement setting = null;
            // Linear search by exact, case-sensitive name; the first match is used.
            foreach (SettingElement element in section.Settings)
            {
                if (element.Name == name)
                {
                    setting = element;
                    break;
                }
            }
            // A name with no matching element returns early, leaving both the file and
            // Settings.Default unchanged.
            if (setting == null) return;
            section.Settings.Remove(setting);
            // InnerText replaces the whole content of the value node with escaped text, so a value
            // such as "a<b" is stored as text rather than as XML markup.
            setting.Value.ValueXml.InnerText = value;
            section.Settings.Add(setting);
            // ConfigurationSaveMode.Full writes all properties of the configuration, not only the
            // modified ones, every time a setting is found.
            apconfig.Save(ConfigurationSaveMode.Full);
            // Updating Settings.Default as well lets code in this process see the new value
            // without reloading the file, e.g. ParameterTransferCommand reading Password.
            Settings.Default[name] = value;
        }

        #region Command members
        public override string[] ToSUTMessages()
        {
            throw new NotImplementedException();
        }

        public override Answer ExpectedAnswer
        {
            // Each read creates a new OkAnswer instance.
            get { return new OkAnswer(); }
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
