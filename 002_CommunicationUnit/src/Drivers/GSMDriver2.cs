/*
 * Drives a modem with AT commands over a SerialDriver. Init opens the serial port, sends the init
 * string, dials, and waits for the modem's answers through readUntilContains. The state field
 * gates Send and both Receive overloads, which pass data straight to the serial driver once a call
 * is connected. DeInit drops back to command mode with "+++", hangs up with ATH, can reset the
 * modem, and always closes the port and sets state to Closed.
 */
using System;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Answers;
using System.Threading;
using System.IO.Ports;

namespace CommunicationUnit.Drivers
{
    class GSMDriver2 : IDriver
    {
        #region Fields

        private SerialDriver serialDriver;

        private enum PortState { Opened, Closed };
        /// <summary>
        /// Closed until Init sees CONNECT; DeInit sets it back to Closed.
        /// </summary>
        private PortState state = PortState.Closed;

        private string comPort;
        private int baudRate;
        private int readTimeout;
        private int dataBits;
        private string dialNumber;
        /// <summary>
        /// Total deadline for readUntilContains and the serial read timeout during command
        /// exchanges; readTimeout replaces it only after a connection is made.
        /// </summary>
        private int connectTimeout;
        private string modemInitString;
        private string modemConnectString;
        private int readInterval;
        private bool resetAfterDisconnect;
        private string modemResetString;
        private int modemResetTimeout;

        #endregion Fields


        #region Ctr

        public GSMDriver2(string comPort, 
            int baudRate, int readTimeout, int readInterval, int connectTimeout,
            int dataBits, string parity, string dialNumber, 
            string modemInitString, string modemConnectString,
            bool resetAfterDisconnect, string modemResetString, int modemResetTimeout)
        {
            this.comPort = comPort;
            this.baudRate = baudRate;
            this.readTimeout = readTimeout;
            this.dataBits = dataBits;
            this.dialNumber = dialNumber;
            this.connectTimeout = connectTimeout;
            this.modemInitString = modemInitString;
            this.modemConnectString = modemConnectString;
            this.readInterval = readInterval;
            this.resetAfterDisconnect = resetAfterDisconnect;
            this.modemResetString = modemResetString;
            this.modemResetTimeout = modemResetTimeout;
            
            serialDriver = new SerialDriver(comPort, baudRate, connectTimeout, readInterval, parity);
        }
        #endregion Ctr

        #region Operations

        /// <summary>
        /// Polls the serial driver until connectTimeout ms have passed since the call and returns
        /// the index of the first word found in a received chunk, or -1 at the deadline. Each chunk
        /// is tested on its own, not joined to earlier ones. For example, the chunk "\r\nNO
        /// CARRIER\r\n" with {"OK","NO CARRIER","SYSSTART"} gives 1. The deadline is only checked
        /// between reads, so a call can run past it by up to one read timeout.
        /// </summary>
        private int readUntilContains(string[] words)
        {
            string modemAnswer = string.Empty;
            DateTime started = DateTime.Now;
            while ((DateTime.Now - started).TotalMilliseconds < this.connectTimeout)
            {
                try
                {
                    modemAnswer = serialDriver.Receive();
                }
                catch (TimeoutException)
                {
                    // A read timeout is not a failure here; the loop re-checks the deadline and
                    // reads again.
                    continue;
                }

                Logger.Log.DebugFormat("Modem -> CU: {0}", AnswerFormats.FormatAnswerString(modemAnswer));
                
                // Words are tried in array order, so if a chunk holds two of them the lower index
                // wins.
                for (int i = 0; i < words.Length; i++)
                    if (modemAnswer.Contains(words[i]))
                        return i;
            }

            return -1;
        }

        /// <summary>
        /// Unlike Send and Receive, this does not check state.
        /// </summary>
        public string ReceiveUntilContains(string[] entries, out int index)
        {
            return serialDriver.ReceiveUntilContains(entries,out index);
        }

        #endregion Operations

        #region IDriver Members

        public DriverOperationResult Init()
        {
            // Init on a driver that is already Opened sends nothing and returns a failed result.
            if(state == PortState.Closed)
            {
                this.serialDriver.Init();
                Logger.Log.Debug("GSM driver v2: Serial driver initialized");

                this.serialDriver.Send(this.modemInitString + "\r\n");
                Logger.Log.Debug("CU -> Modem # " + this.modemInitString + "<CR><LF>");

                // Index 0 ("OK") and index 2 ("SYSSTART") both count as success; -1 and 1 close
                // the port and throw.
                int index = this.readUntilContains(new string[] { "OK", "NO CARRIER","SYSSTART" });
                // A failed step closes the serial port again before it throws.
                if (index == -1 || index == 1)
                    this.serialDriver.DeInit();
                if (index < 0)
                    throw new Exception("No modem answer was received on reset command");
                else if (index == 1)
                    throw new Exception("Modem answer was \"NO CARRIER\"");

                this.serialDriver.Send(this.modemConnectString + this.dialNumber + "\r\n");

                Logger.Log.Debug("CU -> Modem # " + this.modemConnectString + this.dialNumber + "<CR><LF>");

                string[] phoneStates = new string[] { "CONNECT", "NO CARRIER", "NO DIALTONE", "ERROR", "NO ANSWER", "BUSY", "VOICE" };
                // Only index 0 ("CONNECT") counts as success; any other result closes the port and
                // throws, e.g. index 5 gives the message Modem answer was "BUSY".
                index = this.readUntilContains(phoneStates);
                if (index != 0)
                    this.serialDriver.DeInit();
                if (index < 0)
                    throw new Exception("No modem answer was received on call command");
                else if (index >= 1)
                    throw new Exception(string.Format("Modem answer was \"{0}\"", phoneStates[index]));

                // Data reads after connecting use readTimeout instead of connectTimeout.
                this.serialDriver.ReadTimeout = this.readTimeout;

                // The state is set to Opened only after a successful CONNECT; a failed Init has
                // closed the serial port again.
                state = PortState.Opened;

                return new DriverOperationResult(true);
            }

            return new DriverOperationResult(false);
        }

        public void DeInit()
        {
            try
            {
                // Restores the longer timeout so the modem's replies to the hang-up commands have
                // time to arrive.
                this.serialDriver.ReadTimeout = this.connectTimeout;

                // The pauses before and after "+++" give the silent guard time a Hayes modem needs
                // to take it as an escape to command mode rather than as data.
                Thread.Sleep(1000);
                this.serialDriver.Send("+++");
                Thread.Sleep(1000);
                // Replies are only logged; a missing answer is ignored so the hang-up still goes
                // ahead.
                try
                {
                    int index = 0;
                    string modemAnswer = this.serialDriver.ReceiveUntilContains(new string[] { "OK", "NO CARRIER" }, out index);
                    Logger.Log.Debug("Modem -> CU # " + AnswerFormats.FormatAnswerString(modemAnswer));
                }
                catch 
                { }

                this.serialDriver.Send("ATH\r\n");
                try
                {
                    int index = 0;
                    string modemAnswer = this.serialDriver.ReceiveUntilContains(new string[] { "OK", "NO CARRIER" }, out index);
                    Logger.Log.Debug("Modem -> CU # " + AnswerFormats.FormatAnswerString(modemAnswer));
                }
                catch
                { }
                  
                // After the reset command it waits for OK or NO CARRIER, then SYSSTART, and always
                // sleeps modemResetTimeout ms, even when no answer came.
                if (this.resetAfterDisconnect)
                {
                    this.serialDriver.Send(this.modemResetString + "\r\n");
                    try
                    {
                        int index = 0;
                        string modemAnswer = this.serialDriver.ReceiveUntilContains(new string[] { "OK", "NO CARRIER" }, out index);
                        Logger.Log.Debug("Modem -> CU # " + AnswerFormats.FormatAnswerString(modemAnswer));
                        modemAnswer = this.serialDriver.ReceiveUntilContains(new string[] { "SYSSTART" }, out index);
                        Logger.Log.Debug("Modem -> CU # " + AnswerFormats.FormatAnswerString(modemAnswer));
                    }
                    catch
                    { }
                    Thread.Sleep(this.modemResetTimeout); 
                }
            } 
            catch (DriverUninitializedException)
            {}

            // Runs whatever the command steps did, so the port closes and the state is Closed
            // after every DeInit.
            this.serialDriver.DeInit();
            this.state = PortState.Closed;
            Logger.Log.Debug("Connection closed");
        }

        /// <summary>
        /// Receive, Receive(length) and Send throw DriverUninitializedException unless Init has
        /// connected.
        /// </summary>
        public string Receive()
        {
            if (state != PortState.Opened)
                throw new DriverUninitializedException();
            else
                return this.serialDriver.Receive();
        }

        public string Receive(int length)
        {
            if (state != PortState.Opened)
                 throw new DriverUninitializedException();
            else
                return this.serialDriver.Receive(length);
        }

        public void Send(string message)
        {
            if (state != PortState.Opened)
                throw new DriverUninitializedException();
            else
                this.serialDriver.Send(message);
        }

        #endregion IDriver Members
        #region IDriver Members

        /// <summary>
        /// Reflects only the local state set by Init and DeInit; the modem is not queried.
        /// </summary>
        public bool Connected
        {
            get { return this.state == PortState.Opened; }
        }

        #endregion

        #region IDriver Members

        public event ConnectionLostHandler ConnectionLost;

        #endregion

        #region IDriver Members


        /// <summary>
        /// Stored on the serial driver; the readInterval field only feeds the constructor.
        /// </summary>
        public int ReadInterval
        {
            get
            {
                return this.serialDriver.ReadInterval;
            }
            set 
            {
                this.serialDriver.ReadInterval = value;
            }
        }

        #endregion
    }
}
