using System;
using System.Threading;
using CommunicationUnit.Exceptions;
using System.Text;
using MUCCfgMsgHandler;
using System.IO.Ports;
using CommonData;

namespace CommunicationUnit.Drivers
{
    /// <summary>
    /// Driver for GSM modem.
    /// </summary>
    class GSMDriver : IDriver
    {
        #region Fields

        /// <summary>
        /// Message handler.
        /// </summary>
        private MessageHandler msgHandler = new MessageHandler();

        /// <summary>
        /// Name of COM port.
        /// </summary>
        private string comPort;

        /// <summary>
        /// Baud rate.
        /// </summary>
        private int baudRate;

        /// <summary>
        /// Read timeout in milliseconds.
        /// </summary>
        private int readTimeout;

        /// <summary>
        /// Number of data bits.
        /// </summary>
        private int dataBits;

        /// <summary>
        /// Dial number.
        /// </summary>
        private string dialNumber;

        private string modemInitString;

        /// <summary>
        /// Longest wait in milliseconds for the modem to report the dial's outcome.
        /// </summary>
        private int connectionTimeout;

        /// <summary>
        /// Read interval: kept for Communicator, the modem link does not use it.
        /// </summary>
        private int readInterval;

        /// <summary>
        /// Data from the modem not yet taken by Receive: kept by the handler that the constructor
        /// attaches, so what arrives while no Receive waits is not lost.
        /// </summary>
        private StringBuilder receivedData = new StringBuilder();

        /// <summary>
        /// Set when data is kept in receivedData.
        /// </summary>
        private AutoResetEvent dataReceived = new AutoResetEvent(false);

        #endregion Fields


        #region Ctors

        /// <summary>
        /// Initializes class.
        /// </summary>
        /// <param name="comPort">COM port name.</param>
        /// <param name="baudRate">Baud rate.</param>
        /// <param name="readTimeout">Read timeout.</param>
        /// <param name="dataBits">Data bits.</param>
        /// <param name="dialNumber">Dial number.</param>
        /// <param name="connectionTimeout">Connection timeout.</param>
        public GSMDriver(string comPort, int baudRate, int readTimeout, int dataBits, string dialNumber, string modemInitString, int connectionTimeout)
        {
            this.comPort = comPort;
            this.baudRate = baudRate;
            this.readTimeout = readTimeout;
            this.dataBits = dataBits;
            this.dialNumber = dialNumber;
            this.modemInitString = modemInitString;
            this.connectionTimeout = connectionTimeout;

            // Modem messages handler.
            msgHandler.MODEMReceiveDataWrite +=
                new MessageHandler.MODEMReceiveDataWriteDelegate(msgHandler_MODEMReceiveDataWrite);
        }

        #endregion Ctors


        #region Public methods

        /// <summary>
        /// Initializes the device.
        /// </summary>
        public DriverOperationResult Init()
        {
            Parity parity = Parity.None;
            StopBits stopBits = StopBits.One;
            Handshake handshake = Handshake.RequestToSend;

            // These settings go into shared CommonResources before connecting, so every user of
            // those fields sees this driver's values.
            CommonResources.modemToneDialing = true;
            CommonResources.modemInit = true;
            CommonResources.modemInitString = modemInitString;
            CommonResources.modemConnectDelay = 500;
            CommonResources.modemInitDelay = 5000;

            AutoResetEvent modemConnected = new AutoResetEvent(false);
            bool connected = false;

            // Each call to Init adds one more handler to MODEMConnected and none is ever removed,
            // so repeated calls leave older handlers attached.
            msgHandler.MODEMConnected += delegate(string port, string responseText, bool success)
            {
                if (responseText.Contains("CONNECT"))
                {
                    connected = true;
                    modemConnected.Set();
                    Logger.Log.Info("SUT connected");
                }
                else if (!success)
                {
                    modemConnected.Set();
                }
            };

            // Establish connection with modem.
            msgHandler.MODEM_Connect(comPort, baudRate, dataBits, parity, stopBits, handshake, dialNumber);

            // Blocks until the modem reports a "CONNECT" answer or a failed dial, or until the
            // connection timeout, which counts as a failed dial too.
            modemConnected.WaitOne(connectionTimeout);
            modemConnected.Reset();

            if (!connected)
            {
                return new DriverOperationResult(false) { Message = "Connection failed" };
            }

            return new DriverOperationResult(true);
        }

        /// <summary>
        /// Deinitializes the device.
        /// </summary>
        public void DeInit()
        {
            // Sever connection with modem.
            msgHandler.MODEM_Disconnect(comPort);
        }

        /// <summary>
        /// Receives data from SUT.
        /// </summary>
        /// <returns>Read data.</returns>
        public string Receive()
        {
            string data = string.Empty;

            // Waits up to readTimeout for the handler to keep data from this port.
            while (data.Length == 0)
            {
                if (!dataReceived.WaitOne(readTimeout))
                {
                    throw new TimeoutException();
                }
                lock (receivedData)
                {
                    data = receivedData.ToString();
                    receivedData.Clear();
                }
            }

            return data;
        }

        /// <summary>
        /// Receives data from CU.
        /// </summary>
        /// <param name="length">Length of expected data.</param>
        /// <returns>Received data string.</returns>
        public string Receive(int length)
        {
            string data = Receive();

            // Data is cut to at most length characters and shorter data is returned as it is. For
            // example, "ABCDEF" with length 4 gives "ABCD".
            if (data.Length > length)
            {
                data = data.Substring(0, length);
            }

            return data;
        }

        /// <summary>
        /// Sends data to MODEM.
        /// </summary>
        public void Send(string message)
        {
            byte[] data = Encoding.ASCII.GetBytes(message);
            msgHandler.MODEMSendData(comPort, data, 0);
        }

        #endregion Public methods


        #region Private methods

        /// <summary>
        /// Handles data received from MODEM.
        /// </summary>
        /// <param name="buff">Received data buffer.</param>
        /// <param name="count">Number of received bytes.</param>
        private void msgHandler_MODEMReceiveDataWrite(byte[] buff, int count, string comPort)
        {
            // Logs the whole buffer whatever count says.
            Logger.Log.Info(string.Format("Modem -> CU: {0}", Encoding.ASCII.GetString(buff)));

            // Data from other ports is ignored. The port names are compared
            // case-insensitively, so "com1" and "COM1" match.
            if (string.Compare(comPort, this.comPort, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The whole buffer is decoded and the count argument is ignored, so bytes past
                // the received length end up in the string too.
                lock (receivedData)
                {
                    receivedData.Append(Encoding.ASCII.GetString(buff));
                }
                dataReceived.Set();
            }
        }

        #endregion Private methods

        public string ReceiveUntilContains(string[] entries, out int index)
        {
            throw new NotSupportedException();
        }

        #region IDriver Members


        public bool Connected
        {
            get
            {
                return MessageHandler.Is_MODEMConnected();
            }
        }

        public int ReadInterval
        {
            get
            {
                return readInterval;
            }
            set
            {
                readInterval = value;
            }
        }

        #endregion

        #region IDriver Members


        public event ConnectionLostHandler ConnectionLost;

        #endregion
    }
}
