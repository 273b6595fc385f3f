/*
 * Runs IEC 1107 exchanges with a slave unit through one shared Communicator, using a driver that
 * DriverFactory builds from the settings. Send runs under a lock and checks settings, then obtains
 * and opens the driver. Unless the command is a ParameterTransferCommand, it performs a handshake:
 * optional reset, identification request, acknowledgement with the command's data, password
 * request and P1 password. It then sends each message part of the command and gathers multi-block
 * answers. Every outcome, failures included, comes back as a CommunicatorAnswerData holding an
 * Answer plus start and end times. The driver field, abort flag and log list are shared by Send,
 * Connect, Disconnect and Abort, but only Send takes the lock.
 */
namespace CommunicationUnit
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using CommunicationUnit.Answers;
    using CommunicationUnit.Commands;
    using CommunicationUnit.Drivers;
    using CommunicationUnit.Exceptions;

/// <summary>
/// Provides communication with Slave Unit using IEC 1107 protocol.
/// </summary>
    internal class Communicator
    {
        /// <summary>
        /// Pre-defined messages that are used during messages communication.
        /// </summary>
        private static class Messages
        {
            /// <summary>
            /// P1 message transformation string.
            /// </summary>
            public const string PASSWORD_SEND_MESSAGE_FORMAT = "\u0001P1\u0002({0})\u0003<BCC>";
            /// <summary>
            /// Length of Identification Answer Message.
            /// </summary>
            public const int    IDENTIFICATION_ANSWER_LENGTH      = 22;

            /// <summary>
            /// Length of Password Request Message.
            /// </summary>
            public const int    PASSWORD_REQUEST_ANSWER_LENGTH    = 16;

            /// <summary>
            /// Lentgh of Acknowledgement Message.
            /// </summary>
            public const int    ACKNOWLEDGEMENT_ANSWER_LENGTH     = 1;


            /// <summary>
            /// Reset message
            /// </summary>
            public static readonly string RESET_MESSAGE = "\u0001B0\u0003q\r\n";

            /// <summary>
            /// Request message
            /// </summary>
            public static readonly string REQUEST_MESSAGE = "/?{0}!\r\n";

            /// <summary>
            /// Acknowledgement message
            /// </summary>
            public static readonly string ACK_REQUEST_MESSAGE = "\u0006{0}\r\n";

            /// <summary>
            /// Continue transfer message.
            /// </summary>
            public static readonly string CONTINUE_MESSAGE = "\u0006";

            /// <summary>
            /// Regular expression to validate Identification Answer
            /// </summary>
            public static readonly Regex IDENTIFICATION_ANSWER_FORMAT = new Regex(@"^/(.){19}");

            /// <summary>
            /// Regular expression to validate Password Request Answer
            /// </summary>
            public static readonly Regex PASSWORD_REQUEST_ANSWER_FORMAT = new Regex("\u0001P0\u0002\\((\\w|\\s)*\\)\u0003.$");
        
            /// <summary>
            /// Regular expression to validate Acknowledgement Answer
            /// </summary>
            public static readonly Regex ACKNOWLEDGEMENT_ANSWER_FORMAT = new Regex("^\u0006$");

            
        }


        /// <summary>
        /// Abort state.
        /// </summary>
        enum AbortState
        {
            /// <summary>
            /// Initial.
            /// </summary>
            Initial,
            /// <summary>
            /// Aborting.
            /// </summary>
            Aborting
        }

        /// <summary>
        /// Abort state. Used during commands that have huge number of communications.
        /// </summary>
        private AbortState abortState;

        /// <summary>
        /// Static singleton instance of communicator.
        /// </summary>
        private static Communicator instance = new Communicator();

        /// <summary>
        /// Lock object.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Event, fired when connection is lost.
        /// </summary>
        private ConnectionLostHandler connectionLost;

        /// <summary>
        /// Connection Lost event.
        /// </summary>
        public event ConnectionLostHandler ConnectionLost
        {
            // Adds a handler without a lock: the current delegate list is read, a combined list is
            // built from it, and CompareExchange stores that list only if the field still holds
            // the value that was read.
            add
            {
                ConnectionLostHandler currentEvent;
                
                ConnectionLostHandler oldValue = this.connectionLost;
                
                do
                {
                    currentEvent = oldValue;
                    // If another thread changed the field in between, CompareExchange returns that
                    // newer value, which differs from currentEvent, so the loop rebuilds the
                    // combination from it and tries again; on success it returns currentEvent
                    // itself and the loop ends.
                    oldValue     = Interlocked.CompareExchange<ConnectionLostHandler>(ref this.connectionLost, (ConnectionLostHandler)Delegate.Combine( currentEvent, value ), currentEvent );
                }
                while( oldValue != currentEvent );
            }

            // Removes a handler with the same compare-and-retry loop as add; Delegate.Remove
            // returns the list unchanged when the handler is not in it, and null once the last
            // handler is gone.
            remove
            {
                ConnectionLostHandler currentEvent;
                ConnectionLostHandler oldValue = this.connectionLost;
                
                do
                {
                    currentEvent = oldValue;
                    oldValue = Interlocked.CompareExchange<ConnectionLostHandler>( ref this.connectionLost, (ConnectionLostHandler)Delegate.Remove( currentEvent, value ), currentEvent );
                }
                while( oldValue != currentEvent );
            }
        }

        /// <summary>
        /// Communication driver.
        /// </summary>
        private IDriver driver;

        /// <summary>
        /// If true, connection is disconnected after processing. Otherwise driver stays connected.
        /// </summary>
        private bool autoConnectionManagement = true;

        /// <summary>
        /// Gets the Static instance of communicator.
        /// </summary>
        public static Communicator Instance
        {
            // The single instance is created when the type is initialised and the constructor is
            // private, so every caller shares this object, its driver and its log.
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Protocol trace of the current Send: each entry is prefixed with its position, so the
        /// third entry starts with "2 : ". It is cleared only inside Send, after a driver is
        /// available.
        /// </summary>
        List<string> currentLog = new List<string>();

        /// <summary>
        /// Private constructor.
        /// </summary>
        private Communicator()
        {
            
        }

        /// <summary>
        /// Writes to current log.
        /// </summary>
        /// <param name="message">Message.</param>
        private void log( string message )
        {
            // Text goes through AnswerFormats.FormatAnswerString once, and the same formatted text
            // is stored in the trace and written to Logger.
            string formattedMessage = AnswerFormats.FormatAnswerString( message );
            this.currentLog.Add( string.Format( "{0} : {1}", this.currentLog.Count, formattedMessage ) );

            Logger.Log.Info( formattedMessage);
        }
        /// <summary>
        /// Establishes connection.
        /// </summary>
        /// <returns>Answer of connection.</returns>
        public Answer Connect()
        {
            // Connect reuses a held driver and asks DriverFactory only when none is held. A
            // DriverFactoryException leaves Connect, because this call is outside the try. A null
            // from the factory makes the Init call below throw, and that is reported as an
            // EstablishConnectionErrorAnswer.
            if( this.driver == null )
            {
                this.driver = DriverFactory.GetDriver();
                 
            }

            try
            {
                DriverOperationResult initResult = this.driver.Init();
                // A failed Init becomes an error answer built from the driver's message; the
                // driver object is kept, so a later Connect or Send reuses it.
                if( !initResult.IsSuccessful )
                {
                    return new EstablishConnectionErrorAnswer( new Exception( initResult.Message ) );
                }

                // Subscribes on every successful Init; a subscription left from an earlier Init of
                // the same driver instance is removed first, so the handler is subscribed once.
                this.driver.ConnectionLost -= driver_ConnectionLost;
                this.driver.ConnectionLost += new ConnectionLostHandler( driver_ConnectionLost );


            }
            catch( Exception e )
            {
                return new EstablishConnectionErrorAnswer( e );
            }

            // OkAnswer is returned only after Init succeeded and the handler is attached; Connect
            // takes no lock and does not touch the trace.
            return new OkAnswer();
        }

        /// <summary>
        /// Disconencts from device.
        /// </summary>
        public void Disconnect()
        {
            // Clears any pending Abort and closes the driver even when automatic connection
            // management is off; it does not take Send's lock.
            this.abortState = AbortState.Initial;
            deInitDriver( true );
        }

        /// <summary>
        /// De-initializes driver if auto-management is ON.
        /// </summary>
        private void deInitDriver( bool force = false )
        {
            if( this.driver != null )
            {
                // Without force, the driver stays open when automatic connection management is
                // off; error paths pass true to drop a failed connection anyway.
                if( this.autoConnectionManagement || force )
                {
                    // The handler is detached before DeInit, so any ConnectionLost the driver
                    // raises during DeInit is not forwarded to this object's subscribers.
                    this.driver.ConnectionLost -= driver_ConnectionLost;
                    this.driver.DeInit();
                    // Dropping the reference means the next Send or Connect builds a new driver
                    // from the current settings through DriverFactory.
                    this.driver = null;
                }
            }
        }

        /// <summary>
        /// Sends command to device.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <returns>Communicator answer data.</returns>
        public CommunicatorAnswerData Send( Command command )
        {
            // Only one Send runs at a time; Abort, Disconnect and Connect do not take this lock,
            // so they can act on the shared state while a command is in progress.
            lock( this.lockObject )
            {
                // Because the flag is reset here, an Abort issued before Send starts is discarded;
                // only an Abort during the exchange stops it.
                this.abortState = AbortState.Initial;

                bool passVerified = false;
                // Both times start as now so that early returns have values; startTime is set
                // again once the driver is ready, and endTime once all command parts are answered.
                DateTime endTime = DateTime.Now;
                DateTime startTime = DateTime.Now;
                /*
                 *  Checkin custom commands
                 *  Custom commands must ignore driver open/close....
                 */ 
                if( command is ErrorCommand || command is ConfigureCommand )
                {
                    // ErrorCommand and ConfigureCommand never reach the device: their
                    // ExpectedAnswer is returned before any setting is checked or any driver is
                    // created.
                    return new CommunicatorAnswerData( command.ExpectedAnswer, endTime, startTime );
                }


                /*
                 * Checkin config values
                 */
                int checkBaudInt = 0;
                // BaudRate and ReadTimeout must parse as integers for every CommunicationType,
                // including LAN and IP-T, whose drivers are built without a baud rate.
                if( !int.TryParse( Properties.Settings.Default.BaudRate, out checkBaudInt ) )
                {
                    return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( "BaudRate", Properties.Settings.Default.BaudRate ), DateTime.Now, DateTime.Now );
                }

                int checkReadTimeOutInt = 0;
                if( !int.TryParse( Properties.Settings.Default.ReadTimeout, out checkReadTimeOutInt ) )
                {
                    return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( "ReadTimeout", Properties.Settings.Default.ReadTimeout ), DateTime.Now, DateTime.Now );
                }

                try
                {
                    // The driver is built once and reused until deInitDriver drops it, so settings
                    // read by DriverFactory take effect only for a newly built driver.
                    if( this.driver == null )
                    {
                        this.driver = DriverFactory.GetDriver();
                    }
                }
                catch( DriverFactory.DriverFactoryException fe )
                {
                    // DriverFactoryException.Parameter is a setting name and is used here as the
                    // key to fetch that setting's raw value for the error answer, so it must match
                    // a setting exactly.
                    return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( fe.Parameter, (string)Properties.Settings.Default[ fe.Parameter ] ), DateTime.Now, DateTime.Now );
                }

                // GetDriver returns null when CommunicationType matches none of its names; that
                // case is reported as an invalid CommunicationType.
                if( this.driver == null )
                {
                    return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( "CommunicationType", Properties.Settings.Default.CommunicationType ), DateTime.Now, DateTime.Now );
                }

                // The trace is cleared after the configuration checks, so those early returns
                // leave the previous command's trace in place.
                this.currentLog.Clear();

                startTime = DateTime.Now;

                /*
                 * Initializing driver, only if auto-management or connection is dropped
                 */
                if( this.autoConnectionManagement || this.driver.Connected == false )
                {
                    // With automatic management on, the driver is opened on every Send, because it
                    // is closed again at the end of each command; with management off, it is
                    // opened only when it reports that it is not connected.
                    try
                    {
                        Logger.Log.Info( "Connecting...." );

                        DriverOperationResult initResult = this.driver.Init();
                        if( !initResult.IsSuccessful )
                        {
                            // A failed open always forces the driver closed and dropped, whatever
                            // the management mode, so the next Send starts with a freshly built
                            // driver.
                            deInitDriver( true );
                            return new CommunicatorAnswerData( new EstablishConnectionErrorAnswer( new Exception( initResult.Message ) ), startTime, DateTime.Now );
                        }

                        this.driver.ConnectionLost -= driver_ConnectionLost;
                        this.driver.ConnectionLost += new ConnectionLostHandler( driver_ConnectionLost );

                        Logger.Log.Info( "Connected" );
                    }
                    catch( Exception e )
                    {
                        deInitDriver( true );
                        return new CommunicatorAnswerData( new EstablishConnectionErrorAnswer( e ), startTime, DateTime.Now );
                    }

                    // CommunicationDelay is parsed only on this opening path, and the thread then
                    // sleeps that many milliseconds before the first message; for example, 500
                    // gives half a second.
                    int checkCommunicationDelay = 10;
                    if( !int.TryParse( Properties.Settings.Default.CommunicationDelay, out checkCommunicationDelay ) )
                    {
                        return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( "CommunicationDelay", Properties.Settings.Default.CommunicationDelay ), DateTime.Now, DateTime.Now );
                    }


                    Logger.Log.InfoFormat( "Waiting {0} miliseconds", checkCommunicationDelay );
                    Thread.Sleep( checkCommunicationDelay );
                }
                else
                {
                    Logger.Log.Info( "Already connected" );
                }
                try
                {
                    /*
                     * Go to parameter transfer mode.
                     */
                    if( !(command is ParameterTransferCommand))
                    {

                        // SendResetOnStart is optional: a missing or unparsable value counts as
                        // false, because the reset is sent only when TryParse succeeds and yields
                        // true.
                        bool resetOnStart = false;
                        if( bool.TryParse( Properties.Settings.Default.SendResetOnStart, out resetOnStart ) && resetOnStart )
                        {
                            Logger.Log.Info( "Reseting..." );
                            sendReset();
                            Logger.Log.Info( "Reseted" );

                        }

                        try
                        {
                            // Only a TimeoutException from this step ends the exchange here, with
                            // a forced close; the match result stored in passVerified is
                            // overwritten by the password-request step below.
                            passVerified = this.sendRequest( command.DeviceAddress, command );
                        }
                        catch( TimeoutException )
                        {
                            deInitDriver( true );
                            return new CommunicatorAnswerData( new NoRequestAnswerErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                        }

                        // The acknowledgement carries the command's AcknowledgementData; no read
                        // follows it directly, so the next read is the password request.
                        this.sendAcknowledgementRequest( command.AcknowledgementData );

                        /*
                         * Skipping Authorization if requested...
                         */
                        try
                        {
                            // With SkipAuthorization, short-circuit evaluation bypasses both
                            // password steps, so no password request is awaited and no password is
                            // sent.
                            passVerified = command.SkipAuthorization || this.waitPasswordRequest();
                        }
                        catch( TimeoutException )
                        {
                            // Failures after the request step send a reset and release the driver
                            // without force, so with automatic management off the connection stays
                            // held for the next command.
                            this.sendReset();
                            deInitDriver();
                            return new CommunicatorAnswerData( new NoAcknowledgementAnswerErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                        }

                        if( !passVerified )
                        {
                            this.sendReset();
                            deInitDriver();
                            return new CommunicatorAnswerData( new InvalidAcknowledgeAnswerFromatErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                        }

                        try
                        {
                            // sendPassword yields true only when the device answers with a single
                            // ACK character.
                            passVerified = command.SkipAuthorization || this.sendPassword();
                        }
                        catch( TimeoutException )
                        {
                            this.sendReset();
                            deInitDriver();
                            return new CommunicatorAnswerData( new NoP1AnswerErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                        }
                        try
                        {
                            if( !passVerified )
                            {
                                this.sendReset();
                                deInitDriver();
                                return new CommunicatorAnswerData( new InvalidP1AnswerErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                            }
                        }
                        catch( Exception )
                        {
                            // If sending the reset or closing throws, another non-forced close is
                            // attempted and the same InvalidP1 answer is returned.
                            deInitDriver();
                            return new CommunicatorAnswerData( new InvalidP1AnswerErrorAnswer( this.currentLog ), startTime, DateTime.Now );
                        }
                                 
                    }

                    /*
                     * Sending commands.
                     */
                    int driverIntervalBackup = this.driver.ReadInterval;
                    // ReadInterval is scaled only while the command runs: for example, 100 with
                    // ReadIntervalCoeff 3 gives 300, and the finally block below restores 100.
                    this.driver.ReadInterval = driverIntervalBackup * command.ReadIntervalCoeff;

                    string completeAnswer = "";

                    try
                    {
                        completeAnswer = "";
                        try
                        {
                            // Parts are sent in order and completeAnswer is overwritten on each
                            // one, so only the answer to the last part sent reaches AnswerFactory.
                            foreach( string commandPart in command.ToSUTMessages() )
                            {
                                completeAnswer = this.sendCommandWithAnswer( commandPart );


                                // A NAK character or an answer matching ErrorAnswer.Format stops
                                // the remaining parts, and that answer becomes the one the result
                                // is built from.
                                if( completeAnswer == "\u0015" || ErrorAnswer.Format.IsMatch( completeAnswer ) )
                                {
                                    break;
                                }
                            }
                        }
                        catch( InvalidConfigException exc )
                        {
                            // Configuration and abort failures send a reset but do not call
                            // deInitDriver, so the driver is still held after these returns.
                            this.sendReset();
                            return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( exc.FieldName, exc.FieldValue ), startTime, DateTime.Now );
                        }
                        catch( CommandAbortedException exc )
                        {
                            // The exception carries only the blocks fully received before the
                            // abort flag was seen.
                            this.sendReset();
                            return new CommunicatorAnswerData( new CommandAbortedErrorAnswer( exc.ReceivedData ), startTime, DateTime.Now );
                        }
                        catch( TimeoutException )
                        {
                            // On a command timeout the driver is released, so the next command
                            // connects anew.
                            deInitDriver( true );
                            return new CommunicatorAnswerData( new NoCommandAnswerErrorAnswer(), startTime, DateTime.Now );
                        }
                        finally
                        {
                            // The null check is needed because the timeout handler above runs
                            // first and drops the driver; restoring the interval on a null driver
                            // would throw.
                            if( this.driver != null )
                                this.driver.ReadInterval = driverIntervalBackup;
                        }

                        // endTime marks the end of the last received part; the optional reset and
                        // the close below are not counted in it.
                        endTime = DateTime.Now;
                       

                    }
                    catch( TimeoutException )
                    {
                        this.sendReset();
                        return new CommunicatorAnswerData( new NoCommandAnswerErrorAnswer(), startTime, DateTime.Now );
                    }
                    /*
                    * AutoTransferParameters
                    */
                    bool autoTransferParameters = false;
                    // Unlike SendResetOnStart, AutoTransferParameters must parse; otherwise the
                    // command fails even though the device has already answered.
                    if( !bool.TryParse( Properties.Settings.Default.AutoTransferParameters, out autoTransferParameters ) )
                    {
                        this.sendReset();
                        return new CommunicatorAnswerData( new InvalidConfigErrorAnswer( "AutoTransferParameters", Properties.Settings.Default.AutoTransferParameters ), startTime, endTime );
                    }

                    // When the setting is true, a reset is sent after the answer has been
                    // collected.
                    if( autoTransferParameters )
                    {
                        this.sendReset();
                    }
                

                    /*
                     * Create an answer.
                     */
                    this.deInitDriver();
                    // The driver is released here only under automatic management; AnswerFactory
                    // then turns the raw text of the last part's answer into the command's answer.
                    return new CommunicatorAnswerData( new AnswerFactory( completeAnswer, command ).Answer, startTime, endTime );
                }
                catch( DriverUninitializedException e )
                {
                    return new CommunicatorAnswerData( new EstablishConnectionErrorAnswer( e ), startTime, DateTime.Now );
                }
                catch( NullReferenceException)
                {
                    // Disconnect can drop the driver from another thread while Send runs; the
                    // resulting NullReferenceException is reported as an aborted connection
                    // instead of leaving Send.
                    return new CommunicatorAnswerData( new EstablishConnectionErrorAnswer( new Exception( "Connection aborted." ) ), startTime, DateTime.Now );
                }
                
            }
        }



        /// <summary>
        /// Driver connection lost.
        /// </summary>
        /// <param name="message">Message.</param>
        private void driver_ConnectionLost( string message )
        {
            // Forwards the driver's message to this object's ConnectionLost subscribers; nothing
            // happens when none are attached.
            if( this.connectionLost != null )
            {
                connectionLost( message );
            }
        }


        /// <summary>
        /// Sends command.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="loggedCommand">Text written to the log instead of the command, if given.</param>
        private void sendCommand( string command, string loggedCommand = null )
        {
            // A <BCC> placeholder is replaced by the XOR checksum of the text from just after the
            // first SOH up to and including the first ETX; with no SOH, IndexOf gives -1 and the
            // source starts at index 0.
            if( command.IndexOf( "<BCC>" ) != -1 )
            {
                int bccStart = command.IndexOf( "\u0001" ) + 1;
                int bccEnd = command.IndexOf( "\u0003" );

                string bccCalculationSource = command.Substring( bccStart, bccEnd - bccStart + 1 );
                command = command.Replace( "<BCC>", "" + getBCC( bccCalculationSource ) );
            }

            // When a masked text is given, it is logged exactly as passed, while the real command
            // with its computed checksum goes to the driver.
            this.log( "CU -> SUT # " + ( loggedCommand ?? command ) );
            
            this.driver.Send( command );
        }


        /// <summary>
        /// Sends command and receives an answer.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <returns>Device answer.</returns>
        private string sendCommandWithAnswer( string command )
        {
            string partialAnswer;

            // completeAnswer collects every block of a multi-block reply, while
            // partialAnswerString holds only the current block and is cleared for each new one.
            StringBuilder completeAnswer      = new StringBuilder();
            StringBuilder partialAnswerString = new StringBuilder();

            // Matches a block that starts with STX and ends with EOT plus one character, which
            // marks a partial block with more to follow; the block may hold line breaks.
            Regex splitRe = new Regex("^\u0002.*\u0004(.|\n)$", RegexOptions.Singleline);



            // The command itself is sent once; each further block is requested with the continue
            // message.
            this.sendCommand( command );

            bool firstIteration = true;
            do
            {
                // From the second block on, an ACK asks the device for the next block.
                if( !firstIteration )
                {
                    this.log( string.Format( "CU -> SUT : {0}", Messages.CONTINUE_MESSAGE ) );
                    this.sendCommand( Messages.CONTINUE_MESSAGE );
                }

                firstIteration = false;

                partialAnswerString.Clear();

                do
                {
                    // The flag is polled before each read, so an abort takes effect between reads
                    // rather than during a blocking Receive; the exception carries the completed
                    // blocks, not the current partial one.
                    if( this.abortState == AbortState.Aborting )
                    {
                        throw new CommandAbortedException( completeAnswer.ToString() );
                    }

                    if( partialAnswerString.Length > 0 )
                    {
                        partialAnswerString.Append( "\r" );
                        partialAnswerString.Append( "\n" );
                    }

                    partialAnswer = this.driver.Receive();
                    this.log( "SUT -> CU # " + partialAnswer );

                    partialAnswerString.Append( partialAnswer );

                    /*
                     * Only IP Telemetry drivers keep reading within one cycle,
                     * other drivers read a single part.
                     */
                    if( !(this.driver is IPTelemetryDriver) &&
                        !(this.driver is IPTelemetryDriver2) )
                    {
                        // For these other drivers, one Receive is taken as the whole block.
                        break;
                    }

                    /*
                     * Reading untill we recieve answer containing EOT or ETX, or an ACK.
                     */
                } while( !(partialAnswer.Contains( "\u0004" ) || partialAnswer.Contains( "\u0003" ) || partialAnswer == "\u0006") );

                // The outer loop repeats while the block starts with STX and ends with EOT plus
                // one character; a block that ends any other way, such as ETX plus a checksum, is
                // the last one.
                completeAnswer.Append( partialAnswerString.ToString() );
            }
            while( splitRe.IsMatch( partialAnswerString.ToString() ) );

            // Blocks are concatenated with no separator between them.
            return completeAnswer.ToString();
        }

        /// <summary>
        /// Sends request to device.
        /// </summary>
        /// <param name="deviceAddress">Device address.</param>
        /// <param name="command">Command.</param>
        /// <returns>True, if P1 message is correct.</returns>
        private bool sendRequest( string deviceAddress, Command command )
        {
            /*
             * RS485 network technologies uses switching between Send./. Receive mode,
             * so Serial port driver should not be so responsive, as LAN/GSM/IPT drivers
             */
            Logger.Log.Info( "Sending request" );
            // The request carries the device address; for example, address 12345 gives
            // "/?12345!\r\n".
            this.sendCommand( string.Format( Messages.REQUEST_MESSAGE, deviceAddress ) );
            
            // A fixed two-second pause follows every request before reading, whatever the driver
            // type.
            Thread.Sleep( 2000 );

            Logger.Log.Info( "Waiting for answer" );

            string identificationAnswer;


            /*
             * IP Telemetry drivers receive 20 characters, load profile reading
             * receives until CR LF, otherwise the maximum possible value
             * (22 for identification answer) is received.
             */
            if( this.driver is IPTelemetryDriver ||
                this.driver is IPTelemetryDriver2)
            {
                // Twenty characters is exactly the minimum the identification pattern accepts: a
                // slash followed by 19 more characters.
                identificationAnswer = this.driver.Receive( 20 );
            }
            else if( command is ReadMeterLoadProfileCommand )
            {
                int entryIndex;
                // For load-profile commands, reading stops once CR LF has been received; the
                // matched terminator's index is not used.
                identificationAnswer = this.driver.ReceiveUntilContains( new string[] { "\r\n" }, out entryIndex );
            }
            else
            {
                // The pattern has no end anchor, so the two characters after the first 20 of this
                // 22-character read may be anything.
                identificationAnswer = this.driver.Receive( Messages.IDENTIFICATION_ANSWER_LENGTH );
            }

            this.log( "SUT -> CU # " + identificationAnswer );

            // Only the start of the answer is checked: a slash followed by 19 characters other
            // than a newline.
            return Messages.IDENTIFICATION_ANSWER_FORMAT.IsMatch( identificationAnswer );
        }

        /// <summary>
        /// Sends acknowledgement request.
        /// </summary>
        private void sendAcknowledgementRequest(string data)
        {
            Logger.Log.Info( "Sending acknowledgement request" );
            // The message is ACK, then the acknowledgement data, then CR LF.
            this.sendCommand( string.Format(Messages.ACK_REQUEST_MESSAGE, data ) );
        }

        /// <summary>
        /// Waits for password request.
        /// </summary>
        /// <returns>True, if password request is detected.</returns>
        private bool waitPasswordRequest()
        {
            Logger.Log.Info( "Waiting for password request" );
            string passwordRequestAnswer;
            // Only IPTelemetryDriver, which the factory builds for IP-T-OLD, peeks first;
            // IPTelemetryDriver2 reads the fixed 16 characters like the other drivers.
            if( this.driver is IPTelemetryDriver )
            {
                string peek = ((IPTelemetryDriver)this.driver).Peek();
                // Characters ahead of the first SOH are counted and added to the read length; for
                // example, a peek starting with CR LF SOH gives a prefix of 2, so 18 characters
                // are read. With no SOH, the whole peeked text counts as prefix.
                string[] peekParts = peek.Split( '\u0001' );
                int len = peekParts[0].Length;
                passwordRequestAnswer = this.driver.Receive(Messages.PASSWORD_REQUEST_ANSWER_LENGTH + len);
                
           }

            else
            {
                 passwordRequestAnswer = this.driver.Receive( Messages.PASSWORD_REQUEST_ANSWER_LENGTH );
            }
             
            this.log( "SUT -> CU # " + passwordRequestAnswer );
            // The pattern is not anchored at the start, so leading characters pass, but it must
            // end with ETX and exactly one more character. Its fixed parts take 8 of the 16
            // characters read, leaving 8 word or whitespace characters inside the parentheses.
            return Messages.PASSWORD_REQUEST_ANSWER_FORMAT.IsMatch( passwordRequestAnswer );
        }

        /// <summary>
        /// Sends password.
        /// </summary>
        /// <returns>True, if password is correct.</returns>
        private bool sendPassword()
        {
            Logger.Log.Info( "Sending password" );
            // The configured password goes to the device, while the log receives the asterisk
            // version as passed, with its <BCC> placeholder left unreplaced.
            this.sendCommand( string.Format( Messages.PASSWORD_SEND_MESSAGE_FORMAT, Properties.Settings.Default.Password  ),
                              string.Format( Messages.PASSWORD_SEND_MESSAGE_FORMAT, "********" ) );
            
            // A single character is read, and the pattern then requires it to be exactly ACK.
            string acknowledgementAnswer = this.driver.Receive( Messages.ACKNOWLEDGEMENT_ANSWER_LENGTH );

            this.log( "SUT -> CU # " + acknowledgementAnswer );

            return Messages.ACKNOWLEDGEMENT_ANSWER_FORMAT.IsMatch( acknowledgementAnswer );
        }

        /// <summary>
        /// Sends reset.
        /// </summary>
        private void sendReset()
        {
            // The reset message holds no <BCC> placeholder, so sendCommand sends it unchanged,
            // with its fixed final character.
            this.sendCommand( Messages.RESET_MESSAGE );
        }


        /// <summary>
        /// Gets BCC value.
        /// </summary>
        /// <param name="input">Input value</param>
        /// <returns>BCC value.</returns>
        private static char getBCC( string input )
        {
            // Characters outside ASCII become '?' during encoding; every ASCII byte is at most
            // 0x7F, so their XOR is too, and it converts back to the same single character.
            return Encoding.ASCII.GetChars( new byte[1] { getBCC( Encoding.ASCII.GetBytes( input ) ) } )[ 0 ];
        }

        /// <summary>
        /// Gets BCC value.
        /// </summary>
        /// <param name="inputStream">Input stream.</param>
        /// <returns>BCC value.</returns>
        private static byte getBCC( byte[] inputStream )
        {
            // Starts from 0, so null or empty input yields 0; for example, 'A' (0x41) XOR 'B'
            // (0x42) gives 0x03.
            byte val = 0;
            if( inputStream != null && inputStream.Length > 0 )
            {
                for( int i = 0; i < inputStream.Length; i++ )
                {
                    val = (byte)(val ^ inputStream[ i ]);
                }
            }

            return val;
        }



        /// <summary>
        /// Aborts current command.
        /// </summary>
        public void Abort()
        {
            // Sets the flag without the lock, so it can be called while Send runs;
            // sendCommandWithAnswer checks it before each read, and the next Send clears it.
            this.abortState = AbortState.Aborting;
        }

        /// <summary>
        /// Gets or sets whether communicator should manage connection automatically.
        /// </summary>
        public bool AutoConnectionManagement
        {
            // Write-only; the new value applies at the next open decision in Send and the next
            // non-forced close in deInitDriver.
            set { this.autoConnectionManagement = value; }
        }

        public bool Connected
        {
            get {
                    // False whenever no driver is held, for example after a forced close or
                    // Disconnect.
                    return this.driver != null && this.driver.Connected;
            }
        }

    }
}
