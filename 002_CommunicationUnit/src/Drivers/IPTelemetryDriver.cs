#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommunicationUnit.Exceptions;

#endregion

namespace CommunicationUnit.Drivers
{
  /// <summary>
  /// Realizes driver for IP-T telemetry sonnections.
  /// </summary>
  internal class IPTelemetryDriver : IDriver
  {
    /// <summary>
    /// Enumeration of IP-T port states.
    /// </summary>
    private enum PortState
    {
      Connected,
      Opened,
      Closed
    }

    private string iptMasterIP;
    private int iptMasterPort;
    private string iptGateName;
    private string iptGatePassword;
    private string numberToCall;

    private int receiveTimeout;
    private int connectionTimeout;
    private int readInterval;

    private PortState state = PortState.Closed; 

    /// <summary>
    /// Gets value which shows is driver connected to device.
    /// </summary>
    public bool Connected
    {
      // Only a fully dialled link counts as connected, not a gateway login alone.
      get { return state == PortState.Opened; }
    }

    public int ReadInterval
    {
      get { return readInterval; }
      set { readInterval = value; }
    }

    private MUCCfgMsgHandler.MessageHandler msgHandler = new MUCCfgMsgHandler.MessageHandler();
    private Queue<string> receivedMessages = new Queue<string>();

    /// <summary>
    /// Initializies new instance of <see cref="IPTelemetryDriver"/>.
    /// </summary>
    /// <param name="ip">IP-T server address.</param>
    /// <param name="port">IP-T server port.</param>
    /// <param name="userName">Gate name.</param>
    /// <param name="password">Gate password.</param>
    /// <param name="dialNumber">Number to call.</param>
    /// <param name="receiveTimeout">Receive timeout value in milliseconds.</param>
    /// <param name="connectionTimeout">Connection timeout value in milliseconds.</param>
    /// <param name="readInterval">Read interval in milliseconds.</param>
    public IPTelemetryDriver(string ip, int port, string userName, string password, string dialNumber, int receiveTimeout, int connectionTimeout, int readInterval)
    {
      iptMasterIP = ip;
      iptMasterPort = port;
      iptGateName = userName;
      iptGatePassword = password;
      numberToCall = dialNumber;
      this.receiveTimeout = receiveTimeout;
      this.connectionTimeout = connectionTimeout;
      this.readInterval = readInterval;

      // connectionLostHandler removes it; Init attaches it again for the next call.
      msgHandler.IPTDevReceiveDataWrite += DataReceived; 

    }

    /// <summary>
    /// Initializes connection over IP-T.
    /// </summary>
    public DriverOperationResult Init()
    {
      if (state == PortState.Opened)
      {
        return new DriverOperationResult(false);
      }

      // One AutoResetEvent serves both waits. It resets itself after each successful WaitOne, so
      // the second wait needs a new Set.
      AutoResetEvent responseReceivedEvent = new AutoResetEvent(false);
      bool responseReceived = false;
      bool loggedIn = false;

      // Signals on any login response; loggedIn keeps its success flag.
      MUCCfgMsgHandler.MessageHandler.IPTLogedInDelegate iptConnected = (success, clientName) => { loggedIn = success; responseReceivedEvent.Set(); };
      msgHandler.IPTLogedIn += iptConnected;
      Logger.Log.DebugFormat("IP-T Driver # IPTLogIn # Gate : {0}", iptGateName);
      Logger.Log.DebugFormat("IP-T Driver # IPTLogIn # IP : {0}", iptMasterIP);
      Logger.Log.DebugFormat("IP-T Driver # IPTLogedIn # Port : {0}", iptMasterPort);
      msgHandler.IPT_LogIn(iptGateName, iptGatePassword, iptMasterIP, iptMasterPort,
          CommonData.iProtocolUsage.IProtocolUsage_LPD,
          CommonData.iProtocolUsage.IProtocolUsage_Telemetry);

      Logger.Log.Debug(string.Format("IP-T Driver: Connecting to a server with address: {0} ...", iptMasterIP));
      responseReceived = responseReceivedEvent.WaitOne(connectionTimeout);
      // The handler is detached whether or not the response arrived, so a late login reply cannot
      // signal the dial wait below.
      msgHandler.IPTLogedIn -= iptConnected;
      if (!responseReceived || !loggedIn) { 
          Logger.Log.Warn("IP-T Driver: Not connected");
          deInit();
          throw new Exception(string.Format("CommunicationUnit cannot connect to IP-T server with address {0}", iptMasterIP));
      }

      if ( MUCCfgMsgHandler.MessageHandler.Is_IPTClientConnected() ) 
        {
            Logger.Log.Warn("IP-T Driver: Already connected");
            return new DriverOperationResult(false) { Message = "IP-T Driver # Already connected" };
        }

        Logger.Log.Debug("IP-T Driver: Connected");
      // Connected (logged in, not yet dialled) lets DeInit log out if the call below fails. The
      // Connected property still reports false in this state.
      state = PortState.Connected;

      responseReceived = false;
      bool opened = false;
      MUCCfgMsgHandler.MessageHandler.IPTClientOpenResponseDelegate clientResponse = (clientName, sNumberToCall, openState) =>
        {
          // Only state 1 is an open call, as in MessageHandler.
          opened = openState == 1;
          responseReceivedEvent.Set();
        };
      msgHandler.IPTClientOpenResponse += clientResponse;

      Logger.Log.DebugFormat("IP-T Driver # IPTConnect # Gate : {0}", iptGateName);
      Logger.Log.DebugFormat("IP-T Driver # IPTConnect # Number : {0}", numberToCall);
      msgHandler.IPTConnectToClient(iptGateName, "", numberToCall);
      Logger.Log.Debug(string.Format("IP-T Driver: Calling to a client with number {0}...", numberToCall));

      responseReceived = responseReceivedEvent.WaitOne(connectionTimeout);
      msgHandler.IPTClientOpenResponse -= clientResponse;

      if (!responseReceived || !opened)
      {
        Logger.Log.Warn("IP-T Driver: Not answered");
        DeInit();
        throw new Exception(string.Format("CommunicationUnit cannot call to number {0} on address {1}", numberToCall, iptMasterIP));
      }

      Logger.Log.Debug("IP-T Driver: Answered");

      // Drops lines left over from an earlier session before new data is accepted.
      receivedMessages.Clear();
      // Removed first, so the handler is attached once whether or not a lost connection removed it.
      msgHandler.IPTDevReceiveDataWrite -= DataReceived;
      msgHandler.IPTDevReceiveDataWrite += DataReceived;
      // Loss and close handlers are attached only after the call is answered, so a failed dial
      // does not raise ConnectionLost. deInit removes them again.
      msgHandler.IPTClosed += connectionLostHandler;
      msgHandler.IPTClientCloseRequest += clientDisconnectedHandler;
      state = PortState.Opened;
      return new DriverOperationResult(true);
    }

    /// <summary>
    /// DeInitializes connection over IP-T.
    /// </summary>
    public void DeInit()
    {
      // Does nothing when Closed, so repeated calls are harmless. Each of the two steps below
      // waits up to receiveTimeout, and a missed reply is only logged; the state is Closed after.
      if (state == PortState.Opened || state == PortState.Connected)
      {
        AutoResetEvent responseReceivedEvent = new AutoResetEvent(false);
        bool responseReceived = false;

        // The close response only signals. Its closeState is not checked.
        MUCCfgMsgHandler.MessageHandler.IPTClientCloseResponseDelegate clientClose = (clientName, sNumberToCall, closeState) =>
        {
          responseReceivedEvent.Set();
        };
        msgHandler.IPTClientCloseResponse += clientClose;
        msgHandler.IPTDisconnectFromClient(iptGateName);

        Logger.Log.Debug(string.Format("IP-T Driver # Logging out..."));
        responseReceived = responseReceivedEvent.WaitOne(receiveTimeout);
        msgHandler.IPTClientCloseResponse -= clientClose;
        if (responseReceived)
        {
          Logger.Log.Debug(string.Format("IP-T Driver # Successful"));
        }
        else
        {
          Logger.Log.Warn(string.Format("IP-T Driver # Unsuccessful"));
        }

        // The hang-up wait has already consumed any Set, so the same event is reused for the
        // logout reply.
        MUCCfgMsgHandler.MessageHandler.IPTDevClosedDelegate gateClosed = (clientName) =>
          {
            responseReceivedEvent.Set();
          };
        msgHandler.IPTClosed += gateClosed;
        msgHandler.IPT_Logout(iptGateName);
        Logger.Log.Debug(string.Format("IP-T Driver # Disconnecting..."));
        responseReceived = responseReceivedEvent.WaitOne(receiveTimeout);
        msgHandler.IPTClosed -= gateClosed;
        if (responseReceived)
        {
          Logger.Log.Debug(string.Format("IP-T Driver # Successful"));
        }
        else
        {
          Logger.Log.Warn(string.Format("IP-T Driver # Unsuccessful"));
        }
        deInit();
      }
    }

    /// <summary>
    /// Receives data while received string does not contains one of specified strings.
    /// </summary>
    /// <param name="entries">Array with entries.</param>
    /// <param name="index">Index of entry that returned string contains.</param>
    /// <returns>All receved data.</returns>
    public string ReceiveUntilContains(string[] entries, out int index)
    {
      StringBuilder builder = new StringBuilder();
      IEnumerable<int> matches;
      while (true)
      {
        string currentData = Receive();
        builder.Append(currentData);
        string received = builder.ToString();
        // The accumulated text is searched, so an entry split across chunks is found. If several
        // entries match, index is the first match in the order of entries. The loop ends only on
        // a match or when Receive throws.
        matches = entries.Select((entry, entryIndex) => received.Contains(entry) ? (int?)entryIndex : null)
                           .Where(it => it.HasValue).Select(it => it.Value);
        if (matches.Count() > 0)
        {
          break;
        }
      }

      index = matches.ElementAt(0);
      return builder.ToString();
    }

    /// <summary>
    /// Receives data.
    /// </summary>
    /// <returns>String with received data.</returns>
    public string Receive()
    {
      if (state != PortState.Opened)
      {
        throw new DriverUninitializedException();
      }

      // Number of polls before timing out. For example, a 5000 ms timeout with a 100 ms interval
      // gives 50 polls, about 5 s. A zero readInterval throws DivideByZeroException here.
      int receiveCycleCount = receiveTimeout / readInterval;

      int i = 0;
      for (; receivedMessages.Count == 0 && i < receiveCycleCount; i++)
      {
        // connectionLostHandler sets state to Closed, so a waiting caller gives up early instead
        // of sleeping through the full timeout.
        if (state == PortState.Closed)
        {
          throw new TimeoutException();
        }
        Thread.Sleep(readInterval);
      }

      // The loop ends either when a message is queued or when every poll has run. i equals the
      // count only in the second case.
      if (i == receiveCycleCount)
      {
        throw new TimeoutException();
      }

      string message;
      lock (receivedMessages)
      {
        message = receivedMessages.Dequeue();
      }
      return message;
    }

    /// <summary>
    /// Receives needed amount of data.
    /// </summary>
    /// <param name="length">Lenght to receive.</param>
    /// <returns>String with received data.</returns>
    public string Receive(int length)
    {
      if (state != PortState.Opened)
      {
        throw new DriverUninitializedException();
      }

      StringBuilder builder = new StringBuilder();
      string current = Receive();
      builder.Append(current);
      while (builder.ToString().Length < length)
      {
        builder.Append(Receive());
      }
      // Whole messages are consumed, so anything past length is discarded. For example, with
      // length 5 and messages "abc" then "defg", the result is "abcde" and "fg" is dropped.
      return builder.ToString().Substring(0, length);
    }

    public string Peek()
    {
      if (state != PortState.Opened)
      {
        throw new DriverUninitializedException();
      }

      int receiveCycleCount = receiveTimeout / readInterval;

      int i = 0;
      for (; receivedMessages.Count == 0 && i < receiveCycleCount; i++)
      {
        if (state == PortState.Closed)
        {
          throw new TimeoutException();
        }
        Thread.Sleep(readInterval);
      }

      if (i == receiveCycleCount)
      {
        throw new TimeoutException();
      }

      string message;
      lock (receivedMessages)
      {
        message = receivedMessages.Peek();
      }
      return message;
    }

    /// <summary>
    /// Sends data.
    /// </summary>
    /// <param name="message">Data</param>
    public void Send(string message)
    {
      if (state != PortState.Opened)
      {
        throw new DriverUninitializedException();
      }

      // Encoding.ASCII replaces characters outside 0–127 with '?'.
      byte[] data = Encoding.ASCII.GetBytes(message);
      msgHandler.IPTSendData(iptGateName, data, 0);
    }

    private ConnectionLostHandler connectionLostHandlers;

    /// <summary>
    /// Lock-free add and remove. If another thread changes the field between the read and the
    /// CompareExchange, the loop retries with the new value.
    /// </summary>
    public event ConnectionLostHandler ConnectionLost
    {
      add
      {
        ConnectionLostHandler handler = connectionLostHandlers;
        ConnectionLostHandler assumed;
        do
        {
          assumed = handler;
          ConnectionLostHandler wished = (ConnectionLostHandler)Delegate.Combine(assumed, value);
          handler = System.Threading.Interlocked.CompareExchange(ref connectionLostHandlers, wished, assumed);
        } while (handler != assumed);
      }
      remove
      {
        ConnectionLostHandler handler = connectionLostHandlers;
        ConnectionLostHandler assumed;
        do
        {
          assumed = handler;
          ConnectionLostHandler wished = (ConnectionLostHandler)Delegate.Remove(assumed, value);
          handler = System.Threading.Interlocked.CompareExchange(ref connectionLostHandlers, wished, assumed);
        } while (handler != assumed);
      }
    }

    private void clientDisconnectedHandler(string clientName, string number)
        {
            Logger.Log.Warn("IP-T Driver: Client was disconnected");
            // Only logs out of the gateway. The state is left as it is here, and the logout reply
            // arrives through IPTClosed, which runs connectionLostHandler.
            msgHandler.IPT_Logout(iptGateName);
            if (connectionLostHandlers != null)
        {
                connectionLostHandlers("Client was disconnected");
            }
        }

    private void connectionLostHandler(string clientName)
        {
            Logger.Log.Warn("IP-T Driver: Connection was lost");
            // Closing the state makes any pending Receive or Peek throw TimeoutException.
            deInit();
            msgHandler.IPTDevReceiveDataWrite -= DataReceived;
            if (connectionLostHandlers != null)
        {
                connectionLostHandlers("Connection was lost");
            }
        }

    private void DataReceived(byte[] buff, int count, string clientName, string sNumberToCall)
    {
      // Taken for the whole decode and enqueue, using the same lock as Receive and Peek when they
      // read the queue.
      lock (receivedMessages)
      {
        // Taking each byte modulo 128 clears the top bit, so the data is always 7-bit ASCII. For
        // example, 193 (0xC1) becomes 65 (0x41).
        byte[] asciiBytes = buff.Select(bt => (byte)(bt % 128)).ToArray();
        string text = Encoding.ASCII.GetString(asciiBytes, 0, count);
        // Each CRLF-terminated line becomes its own queue entry, without the CRLF, and empty lines
        // are dropped. A line split across two callbacks is queued as two entries.
        string[] messages = text.Split(new string[] { "\r\n" }, Int32.MaxValue, StringSplitOptions.RemoveEmptyEntries);

          foreach (var message in messages)
          {
              Logger.Log.DebugFormat("IP-T Driver: Received message (part): {0} Length: {1}", Answers.AnswerFormats.FormatAnswerString(message), message.Length);
            receivedMessages.Enqueue(message);
          }
      }
    }

    private void deInit()
    {
      // Local cleanup only. Nothing is sent to the gateway.
      receivedMessages.Clear();
      msgHandler.IPTClosed -= connectionLostHandler;
      msgHandler.IPTClientCloseRequest -= clientDisconnectedHandler;
      state = PortState.Closed; 
    }
    
  }
}
