/// <summary>
/// Driver Factory for creating instances of Communication Driver according to PropertiesFile
/// </summary>
namespace CommunicationUnit.Drivers
{
    using System;

    using CommunicationUnit.Properties;

    /// <summary>
    /// Drivers Factory
    /// </summary>
    internal static class DriverFactory
    {
        /// <summary>
        /// Represents exception that is thrown when factory could not
        /// create aproperate driver.
        /// </summary>
        public class DriverFactoryException : Exception
        {
            /// <summary>
            /// Name of the setting that failed to parse; Communicator.Send uses it as the key into
            /// Settings.Default, so it must be an exact setting name.
            /// </summary>
            private string parameter;
            /// <summary>
            /// Only the parameter name is stored; no message is passed to the base Exception.
            /// </summary>
            public DriverFactoryException( string parameter )
            {
                this.parameter = parameter;
            }

            public string Parameter
            {
                get { return this.parameter; }
            }
        }
        /// <summary>
        /// Gets driver to be used.
        /// </summary>
        /// <returns>Driver according to properties file.</returns>
        public static IDriver GetDriver()
        {
            // CommunicationType is compared ordinally and case-insensitively against each name in
            // turn, and the first match decides the driver; a null or unknown value matches
            // nothing and falls through to the final null.
            string type = Properties.Settings.Default.CommunicationType;
            // Serial-OLD builds SerialDriver, while Serial builds SerialDriver2; both take the
            // same five values, with SerialPort and Parity passed straight from the settings
            // without checks.
            if( String.Compare( type, "Serial-OLD", StringComparison.OrdinalIgnoreCase ) == 0)
            {

                int baudRate;
                // int.TryParse accepts surrounding whitespace and a leading sign, so " 9600 "
                // parses as 9600; settings are parsed in a fixed order, and the first failure is
                // the one named in the exception.
                if( !int.TryParse( Settings.Default.BaudRate, out baudRate ) )
                {
                    // Send rejects a bad BaudRate or ReadTimeout before it calls this factory, so
                    // these two throws are reached only through other callers such as Connect.
                    throw new DriverFactoryException( "BaudRate" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                // ReadInterval goes to the driver's constructor; Send later scales the driver's
                // ReadInterval property for each command and then restores it.
                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }
                return new SerialDriver( Settings.Default.SerialPort, baudRate, readTimeout, readInterval, Settings.Default.Parity );
            }

            // The comparison covers the whole string, so "Serial" never matches "Serial-OLD", and
            // the order of these two checks does not change the result.
            if( String.Compare( type, "Serial", StringComparison.OrdinalIgnoreCase ) == 0 )
            {

                int baudRate;
                if( !int.TryParse( Settings.Default.BaudRate, out baudRate ) )
                {
                    throw new DriverFactoryException( "BaudRate" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }
                return new SerialDriver2( Settings.Default.SerialPort, baudRate, readTimeout, readInterval, Settings.Default.Parity );
            }


            // GSM builds GSMDriver, which gets no ReadInterval or Parity; it needs DataBits and
            // ConnectionTimeout instead, and the dial number and init string are passed unchecked.
            if( String.Compare( type, "GSM", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                int BaudRate;
                if( !int.TryParse( Settings.Default.BaudRate, out BaudRate ) )
                {
                    throw new DriverFactoryException( "BaudRate" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int dataBits;
                if( !int.TryParse( Settings.Default.DataBits, out dataBits ) )
                {
                    throw new DriverFactoryException( "DataBits" );
                }

                // No range check is applied, so a zero or negative ConnectionTimeout reaches the
                // driver unchanged.
                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }
                return new GSMDriver(
                    Settings.Default.SerialPort,
                    BaudRate,
                    readTimeout, dataBits, Settings.Default.ModemDialNumber,
                    Settings.Default.ModemInitString, connectionTimeout );
            }

            if(String.Compare( type, "Modem", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                /* 
                 * IDLE: Checking serial port, along with existance of Initialized modem.
                 * INITIALIZING: Sends Init String and waits for "OK" answer.
                 * CONNECTING: Tryies to connect to remote peer.
                 * If Connection is established, switches to TRANSPARENT mode.
                 * If connection is lost, switches to IDLE.
                 */

                /*
                 * Load parameters from config values.
                 */
                int baudRate;
                // The Modem branch builds GSMDriver3 from seven checked settings: six integers and
                // the ModemResetAfterDisconnect boolean, each failure naming its own setting.
                if( !int.TryParse( Settings.Default.BaudRate, out baudRate ) )
                {
                    throw new DriverFactoryException( "BaudRate" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int dataBits;
                if( !int.TryParse( Settings.Default.DataBits, out dataBits ) )
                {
                    throw new DriverFactoryException( "DataBits" );
                }

                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }

                // bool.TryParse accepts only "true" or "false" in any letter case, with
                // surrounding whitespace allowed; values such as "1" or "yes" make the factory
                // throw.
                bool modemResetAfterDisconnect;
                if( !bool.TryParse( Settings.Default.ModemResetAfterDisconnect, out modemResetAfterDisconnect ) )
                {
                    throw new DriverFactoryException( "ModemResetAfterDisconnect" );
                }

                int modemResetTimeout = 0;
                if( !int.TryParse( Settings.Default.ModemResetTimeout, out modemResetTimeout ) )
                {
                    throw new DriverFactoryException( "ModemResetTimeout" );
                }

                // ModemDialNumber, ModemInitString, ModemConnectString and ModemResetString are
                // passed on without any checks.
                return new GSMDriver3(
                    // commonn
                    Settings.Default.SerialPort,
                    baudRate,
                    readTimeout,
                    readInterval,
                    connectionTimeout,
                    dataBits,
                    Settings.Default.Parity,

                    // modem
                    Settings.Default.ModemDialNumber,
                    Settings.Default.ModemInitString,
                    Settings.Default.ModemConnectString,
                    modemResetAfterDisconnect,
                    Settings.Default.ModemResetString,
                    modemResetTimeout
                    );
            }

            //
            // Old driver, supports auto-reconnection on lost communication
            if( String.Compare( type, "Modem-OLD", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                // Modem-OLD parses the same seven settings as Modem, in the same order, and
                // differs only in building GSMDriver2.
                int baudRate;
                if( !int.TryParse( Settings.Default.BaudRate, out baudRate ) )
                {
                    throw new DriverFactoryException( "BaudRate" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int dataBits;
                if( !int.TryParse( Settings.Default.DataBits, out dataBits ) )
                {
                    throw new DriverFactoryException( "DataBits" );
                }

                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                int readInterval;
                if(!int.TryParse(Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }

                bool modemResetAfterDisconnect;
                if( !bool.TryParse( Settings.Default.ModemResetAfterDisconnect, out modemResetAfterDisconnect ) )
                {
                    throw new DriverFactoryException( "ModemResetAfterDisconnect" );
                }

                int modemResetTimeout;
                if( !int.TryParse( Settings.Default.ModemResetTimeout, out modemResetTimeout ) )
                {
                    throw new DriverFactoryException( "ModemResetTimeout" );
                }

                return new GSMDriver2( Settings.Default.SerialPort, baudRate, readTimeout, readInterval, connectionTimeout,
                 dataBits,
                 Settings.Default.Parity,
                 Settings.Default.ModemDialNumber,
                 Settings.Default.ModemInitString,
                 Settings.Default.ModemConnectString,
                 modemResetAfterDisconnect, Settings.Default.ModemResetString, modemResetTimeout );
            }

            if( String.Compare( type, "IP-T", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                // The IP-T branches use IPTMasterPort instead of BaudRate, but Send still requires
                // BaudRate to parse before it calls this factory.
                int IPTMasterPort;
                if( !int.TryParse( Settings.Default.IPTMasterPort, out IPTMasterPort ) )
                {
                    throw new DriverFactoryException( "IPTMasterPort" );
                }

                

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                // Parsed numbers get no range check here; for example, a ReadInterval of -5 parses
                // and is passed on.
                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }
                // For IPTelemetryDriver2, Communicator reads a fixed 20-character identification
                // and keeps reading within each block, but it does not peek before the password
                // request. The master IP, user name, password and dial number are passed
                // unchecked.
                return new IPTelemetryDriver2(
                    Settings.Default.IPTMasterIP ,
                    IPTMasterPort,
                    Settings.Default.IPTUserName,
                    Settings.Default.IPTPassword,
                    Settings.Default.IPTDialNumber,
                    readTimeout,
                    connectionTimeout,
                    readInterval);
            }

            //
            // Old driver, supports auto-reconnection on lost communication
            if(String.Compare(type, "IP-T-OLD", StringComparison.OrdinalIgnoreCase) == 0 )
            {
                // IP-T-OLD builds IPTelemetryDriver, the only driver type for which Communicator
                // peeks ahead before reading the password request.
                int IPTMasterPort;
                if( !int.TryParse( Settings.Default.IPTMasterPort, out IPTMasterPort ) )
                {
                    throw new DriverFactoryException( "IPTMasterPort" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }
                return new IPTelemetryDriver(
                    Settings.Default.IPTMasterIP,
                    IPTMasterPort,
                    Settings.Default.IPTUserName,
                    Settings.Default.IPTPassword,
                    Settings.Default.IPTDialNumber,
                    readTimeout,
                    connectionTimeout,
                    readInterval );
            }

            //
            // New driver, simple, most-low level driver, without any 
            // "highly-communicated" connection control
            if( String.Compare( type, "LAN", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                // LAN builds LanDriver3 from LANServerIP plus six parsed settings; LAN-OLD parses
                // the same six in the same order and builds LANDriver2.
                int ServerPort;
                if( !int.TryParse( Settings.Default.LANServerPort, out ServerPort ) )
                {
                    throw new DriverFactoryException( "LANServerPort" );
                }

                // LANUseSSL and LANPing are read with bool.TryParse, so only true or false in any
                // letter case is accepted.
                bool useSSL;
                if( !bool.TryParse( Settings.Default.LANUseSSL, out useSSL ) )
                {
                    throw new DriverFactoryException( "LANUseSSL" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }
                
                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }

                bool pingBeforeConnect;

                if( !bool.TryParse( Settings.Default.LANPing, out pingBeforeConnect ) )
                {
                    throw new DriverFactoryException( "LANPing" );
                }

                return new LanDriver3(
                    Settings.Default.LANServerIP,
                    ServerPort, 
                    useSSL,
                    readTimeout,
                    connectionTimeout,
                    readInterval,
                    pingBeforeConnect );
            }

            //
            // Old driver, supports auto-reconnection on lost communication
            if( String.Compare( type, "LAN-OLD", StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                // As in the LAN branch, a bad LANServerPort is reported before any other setting,
                // because it is parsed first.
                int ServerPort;
                if( !int.TryParse( Settings.Default.LANServerPort, out ServerPort ) )
                {
                    throw new DriverFactoryException( "LANServerPort" );
                }

                bool useSSL;
                if( !bool.TryParse( Settings.Default.LANUseSSL, out useSSL ) )
                {
                    throw new DriverFactoryException( "LANUseSSL" );
                }

                int readTimeout;
                if( !int.TryParse( Settings.Default.ReadTimeout, out readTimeout ) )
                {
                    throw new DriverFactoryException( "ReadTimeout" );
                }

                int connectionTimeout;
                if( !int.TryParse( Settings.Default.ConnectionTimeout, out connectionTimeout ) )
                {
                    throw new DriverFactoryException( "ConnectionTimeout" );
                }

                int readInterval;
                if( !int.TryParse( Settings.Default.ReadInterval, out readInterval ) )
                {
                    throw new DriverFactoryException( "ReadInterval" );
                }

                bool pingBeforeConnect;

                if( !bool.TryParse( Settings.Default.LANPing, out pingBeforeConnect ) )
                {
                    throw new DriverFactoryException( "LANPing" );
                }

                return new LANDriver2(
                    Settings.Default.LANServerIP,
                    ServerPort,
                    useSSL,
                    readTimeout,
                    connectionTimeout,
                    readInterval,
                     pingBeforeConnect );
            }
            // When no name matches, null is returned rather than an exception; Send turns this
            // into an invalid CommunicationType answer, while in Connect the following Init call
            // throws and becomes a connection error.
            return null;
        }
    }
}
