/*
 * Drives a dial-up modem over a serial line as a state machine: Init sends the init string, dials
 * on OK and reports success once CONNECT arrives, while DeInit escapes to command mode, hangs up
 * and can also reset the modem. Replies arrive on the serial driver's callback through
 * serialDriver_MessageReceived, which maps keywords to handlers that move the shared state field
 * under lock(this). Callers block on AutoResetEvents that one-shot handlers on the private
 * State2Initial, State2Connected and State2ModemResetting3 events release. Init must succeed
 * before Send and Receive are used; otherwise those wait for the next Initial and then throw.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;

namespace CommunicationUnit.Drivers
{
  internal class GSMDriver3 : IDriver
  {
    #region State

    /// <summary>
    /// A normal session runs Initial, Initializing, Connecting, Connected; teardown from Connected
    /// goes ModeChanging, Disconnecting, Initial, and with resetAfterDisconnect on continues
    /// through ModemResetting, ModemResetting2 and ModemResetting3 back to Initial.
    /// </summary>
    private enum State
    {
      Initial,
      Initializing,
      Connecting,
      ConnectionFailed,
      Connected,
      ModeChanging,
      ModemResetting,
      ModemResetting2,
      ModemResetting3,
      Disconnecting
    }

    private State state = State.Initial;

    #endregion

    private SerialDriver2 serialDriver;

    private string comPort;
    private int baudRate;
    private int readTimeout;
    private int dataBits;
    private string dialNumber;
    private int connectTimeout;
    private string modemInitString;
    private string modemConnectString;
    private int readInterval;
    /// <summary>
    /// When true, teardown reaches Initial twice, once after hang-up and once after the reset wait,
    /// so the waiters in Init, WaitDeInit, Receive and Send wait for the second one as well.
    /// </summary>
    private bool resetAfterDisconnect;
    private string modemResetString;
    private int modemResetTimeout;

    public delegate void MessageReceivedHandler(string message);

    #region StateChangedHandlers

    /// <summary>
    /// Fired from changeState inside lock(this) after state has changed; subscribers are lambdas
    /// that remove themselves and set a waiter, so they must be re-added to catch a later
    /// transition.
    /// </summary>
    private delegate void StateChangedHandler(State oldState, State newState);

    private event StateChangedHandler State2Initial;

    private event StateChangedHandler State2Connected;

    private event StateChangedHandler State2ModemResetting3;

    #endregion

    public event MessageReceivedHandler MessageReceived;

    public GSMDriver3(string comPort,
                      int baudRate,
                      int readTimeout,
                      int readInterval,
                      int connectTimeout,
                      int dataBits,
                      string parity,
                      string dialNumber,
                      string modemInitString,
                      string modemConnectString,
                      bool resetAfterDisconnect,
                      string modemResetString,
                      int modemResetTimeout)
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

      // The serial driver gets connectTimeout and readInterval as copies, so later changes through
      // ReadInterval do not reach it.
      serialDriver = new SerialDriver2(comPort, baudRate, connectTimeout, readInterval, parity);
      serialDriver.MessageReceived += serialDriver_MessageReceived;
    }

    /// <summary>
    /// Monitor locks are reentrant, so callers already holding lock(this) may call this. Entering
    /// Initial from any other state also raises ConnectionLost, including during a normal DeInit;
    /// entering Initial from Initial only fires State2Initial.
    /// </summary>
    private void changeState(State newState)
    {
      lock (this)
      {
        Logger.Log.DebugFormat("GSMDriver3 # State # {0} -> {1}", state, newState);

        State oldState = state;
        state = newState;

        switch (state)
        {
          case State.Initial:
            if (State2Initial != null)
              State2Initial(oldState, state);
            if (oldState != State.Initial && ConnectionLost != null)
              ConnectionLost("Connection lost");
            break;
          case State.Connected:
            if (State2Connected != null)
              State2Connected(oldState, state);
            break;
          case State.ModemResetting3:
            if (State2ModemResetting3 != null)
              State2ModemResetting3(oldState, state);
            break;
        }
      }
    }

    /// <summary>
    /// Keywords are tested in order, so a line containing OK counts as OK even if it holds another
    /// keyword, and CONNECT is matched before the failure words. Each recognised reply calls
    /// serialDriver.Receive once, twice for CONNECT, and drops the result before acting.
    /// </summary>
    private void serialDriver_MessageReceived(string message)
    {
      if (message.Contains("OK"))
      {
        serialDriver.Receive();
        OK_Received();
      }
      else if (message.Contains("SYSSTART"))
      {
        serialDriver.Receive();
        SYSSTART_Received();
      }
      else if (message.Contains("CONNECT"))
      {
        serialDriver.Receive();
        serialDriver.Receive();
        CONNECT_Received();
      }
      else if (message.Contains("NO CARRIER") ||
               message.Contains("NO DIALTONE") ||
               message.Contains("ERROR") ||
               message.Contains("NO ANSWER") ||
               message.Contains("BUSY") ||
               message.Contains("VOICE"))
      {
        serialDriver.Receive();
        // Any failure reply marks ConnectionFailed and then calls DeInit, whose ConnectionFailed
        // branch drops to Initial and so releases a waiting Init with a failure result.
        changeState(State.ConnectionFailed);
        DeInit();
      }
      else
      {
        // Lines with no known keyword are only logged and handed to MessageReceived subscribers.
        Logger.Log.WarnFormat("GSMDriver3 # Receiced a message: {0} # State: {1}",
                              AnswerFormats.FormatAnswerString(message),
                              state);

        if (MessageReceived != null)
          MessageReceived(message);
      }
    }

    /// <summary>
    /// SYSSTART during ModemResetting2 completes the reset; in any other state the modem is treated
    /// as restarted and the driver falls back to Initial.
    /// </summary>
    private void SYSSTART_Received()
    {
      Action actionToExecute;
      lock (this)
      {
        if (state == State.ModemResetting2)
          actionToExecute = () => changeState(State.ModemResetting3);
        else
          actionToExecute = () => changeState(State.Initial);
      }
      if (actionToExecute != null)
        actionToExecute();
    }

    /// <summary>
    /// Initializing: init accepted, so dial. ModeChanging: the +++ escape was accepted, so hang up.
    /// Disconnecting: ATH accepted, back to Initial. ModemResetting: reset accepted, now await
    /// SYSSTART. The action is chosen under the lock and run after it is released.
    /// </summary>
    private void OK_Received()
    {
      Action actionToExecute = null;
      lock (this)
      {
        switch (state)
        {
          case State.Initializing:
            actionToExecute = Connect;
            break;
          case State.Disconnecting:
            actionToExecute = () => changeState(State.Initial);
            break;
          case State.ModeChanging:
            actionToExecute = Disconnect;
            break;
          case State.ModemResetting:
            actionToExecute = () => changeState(State.ModemResetting2);
            break;

          default:
            Logger.Log.WarnFormat("GSMDriver3 # Received OK message in an unexpected state: {0}", state);
            break;
        }
      }
      if (actionToExecute != null)
        actionToExecute();
    }

    private void Connect()
    {
      lock (this)
      {
        changeState(State.Connecting);
        // The dial command is modemConnectString followed directly by dialNumber; a CONNECT reply
        // then moves Connecting to Connected.
        serialDriver.Send(modemConnectString + dialNumber + "\r\n");
      }
    }

    /// <summary>
    /// Reached from OK_Received after the +++ escape. From Initial it does nothing; if a hang-up or
    /// reset is already under way it waits in WaitDeInit instead of sending ATH again.
    /// </summary>
    private void Disconnect()
    {
      Logger.Log.DebugFormat("GSMDriver3 # Disconnect # State : {0}.", state);

      bool alreadyDisconnecting = false;
      lock (this)
      {
        if (state == State.Initial)
        {
          Logger.Log.DebugFormat("GSMDriver3 # DeInit # State is already initial # State : {0}.", state);
          return;
        }

        alreadyDisconnecting =
          state == State.Disconnecting ||
          state == State.ModemResetting ||
          state == State.ModemResetting2 ||
          state == State.ModemResetting3;

        if (!alreadyDisconnecting)
        {
          Logger.Log.DebugFormat("GSMDriver3 # Disconnect # Disconnecting");
          DisconnectWOLock();
        }
      }

      if(alreadyDisconnecting)
      {
        Logger.Log.DebugFormat("GSMDriver3 # Disconnect # State is already a disconnect state # State : {0}.", state);
        WaitDeInit();
      }
    }

    /// <summary>
    /// Caller must hold lock(this); the OK that answers ATH moves Disconnecting to Initial.
    /// </summary>
    private void DisconnectWOLock()
    {
      changeState(State.Disconnecting);
      serialDriver.Send("ATH\r\n");
    }

    private void CONNECT_Received()
    {
      lock (this)
      {
        // A CONNECT that arrives in any state other than Connecting is ignored.
        if (state == State.Connecting)
          changeState(State.Connected);
      }
    }

    #region Implementation of IDriver

    /// <summary>
    /// The handlers are subscribed before the state change and the send, so a fast reply is not
    /// missed; whichever of Connected or Initial comes first removes both handlers, records the
    /// outcome and sets the waiter.
    /// </summary>
    public DriverOperationResult Init()
    {
      Logger.Log.Debug("GSMDriver3 # Init");

      AutoResetEvent waiter = new AutoResetEvent(false);
      bool isSuccessful = false;

      StateChangedHandler connectedHandler = null;
      StateChangedHandler initialHandler = null;

      lock (this)
      {
        if (state != State.Initial)
        {
          Logger.Log.WarnFormat("GSMDriver3 # Init # State is not initial. Current state is {0}", state);
          return new DriverOperationResult(isSuccessful: false)
                 {
                   Message = "State is not initial."
                 };
        }

        connectedHandler = new StateChangedHandler((os, ns) =>
                                                   {
                                                     isSuccessful = true;
                                                     State2Connected -= connectedHandler;
                                                     State2Initial -= initialHandler;
                                                     waiter.Set();
                                                   });

        State2Connected += connectedHandler;

        initialHandler = new StateChangedHandler((os, ns) =>
                                                 {
                                                   isSuccessful = false;
                                                   State2Connected -= connectedHandler;
                                                   State2Initial -= initialHandler;
                                                   waiter.Set();
                                                 });

        State2Initial += initialHandler;

        changeState(State.Initializing);
        serialDriver.Init();
        serialDriver.Send(modemInitString + "\r\n");
      }
      // One wait of connectTimeout ms covers the whole init, dial and connect sequence.
      bool isSignaled = waiter.WaitOne(connectTimeout);

      if (!isSignaled)
      {
        Logger.Log.Warn("GSMDriver3 # Init # Connection failed. Timeout");
        return new DriverOperationResult(isSuccessful: false)
               {
                 Message = "Connection failed. Timeout"
               };
      }

      if (!isSuccessful)
      {
        Logger.Log.Warn("GSMDriver3 # Init # Connection failed");
        // After a failed dial, DeInit reaches Initial a second time once it has slept
        // modemResetTimeout, so the self-removing handler is subscribed again to wait for that
        // before returning.
        if (resetAfterDisconnect)
        {
          Logger.Log.Debug("GSMDriver3 # Init # Waiting initial state again");
          State2Initial += initialHandler;
          isSignaled = waiter.WaitOne(modemResetTimeout);

          if (isSignaled)
            Logger.Log.Debug("GSMDriver3 # Init # State = Initial");
          else
            Logger.Log.Debug("GSMDriver3 # Init # State != Initial");
        }
        
        return new DriverOperationResult(isSuccessful: false)
               {
                 Message = "Connection failed"
               };
      }
      Logger.Log.Debug("GSMDriver3 # Init # Connected");

      return new DriverOperationResult(isSuccessful: true);
    }

    /// <summary>
    /// Blocks with no time limit until a teardown run elsewhere reaches Initial, and with
    /// resetAfterDisconnect on until it reaches Initial again after the reset step.
    /// </summary>
    private void WaitDeInit()
    {
      Logger.Log.Debug("GSMDriver3 # WaitDeInit");

      AutoResetEvent waiter = new AutoResetEvent(false);
      StateChangedHandler initialHandler = null;

      initialHandler = new StateChangedHandler((os, ns) =>
      {
        State2Initial -= initialHandler;
        waiter.Set();
      });

      State2Initial += initialHandler;

      waiter.WaitOne();

      if (resetAfterDisconnect)
      {
        State2Initial += initialHandler;
        waiter.WaitOne();
      }

      Logger.Log.Debug("GSMDriver3 # WaitDeInit # Deinitialized");
    }

    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
    public void DeInit()
    {
      Logger.Log.Debug("GSMDriver3 # DeInit");

      if (state == State.Initial)
      {
        Logger.Log.DebugFormat("GSMDriver3 # DeInit # State is already initial # State : {0}.", state);
        return;
      }

      if (state == State.Disconnecting ||
          state == State.ModeChanging ||
          state == State.ModemResetting ||
          state == State.ModemResetting2 ||
          state == State.ModemResetting3)
      {
        Logger.Log.DebugFormat("GSMDriver3 # DeInit # State is already a disconnect state # State : {0}.", state);
        WaitDeInit();
        return;
      }


      AutoResetEvent waiter = new AutoResetEvent(false);
      StateChangedHandler initialHandler = null;

      initialHandler = new StateChangedHandler((os, ns) =>
      {
        State2Initial -= initialHandler;
        waiter.Set();
      });

      // Subscribed before any command goes out so the Initial reached by the hang-up cannot be
      // missed.
      State2Initial += initialHandler;

      lock (this)
      {
        serialDriver.ClearMessages();
        if (state == State.Connected)
        {
          changeState(State.ModeChanging);
          // Leaves the line quiet before the +++ escape so the modem treats it as a return to
          // command mode rather than data.
          Thread.Sleep(1000);
          serialDriver.Send("+++");
        }
        else if (state == State.ModeChanging ||
                 state == State.ModemResetting ||
                 state == State.ModemResetting2 ||
                 state == State.Disconnecting)
        {
          return;
        }
        else if (state == State.Connecting)
        {
          changeState(State.Disconnecting);
          DisconnectWOLock();
        }
        else if (state == State.ConnectionFailed)
        {
          // A failed dial needs no hang-up, so it goes straight to Initial, which releases a
          // waiting Init and raises ConnectionLost.
          changeState(State.Initial);
        }
      }

      if (state != State.Initial)
      {
        // Waits up to connectTimeout for the OK to ATH to bring the state to Initial; on timeout
        // the state is forced to Initial.
        bool isSuccessful = waiter.WaitOne(connectTimeout);
        if (!isSuccessful)
        {
          Logger.Log.Warn("GSMDriver3 # DeInit # Disconnection was unsuccessful. Timeout.");
          changeState(State.Initial);
        }

        if (resetAfterDisconnect)
        {
          Logger.Log.Debug("GSMDriver3 # DeInit # Resetting modem");
          lock (this)
          {
            StateChangedHandler modemResetting3Handler = null;

            modemResetting3Handler = new StateChangedHandler((os, ns) =>
            {
              State2ModemResetting3 -= modemResetting3Handler;
              waiter.Set();
            });

            // The same waiter is reused; it is set when ModemResetting3 is reached after the
            // reset's OK and the following SYSSTART.
            State2ModemResetting3 += modemResetting3Handler;
            changeState(State.ModemResetting);
            serialDriver.Send(modemResetString + "\r\n");
          }

          // If the reset already dropped to Initial, the method closes the port and returns here.
          if (state != State.Initial)
          {
            // On timeout the state is forced to Initial so the driver does not stay in a reset
            // state.
            isSuccessful = waiter.WaitOne(modemResetTimeout);
            if (!isSuccessful)
            {
              Logger.Log.Warn("GSMDriver3 # DeInit # Modem reset was unsuccessful. Timeout.");
              changeState(State.Initial);
            }
          }
          else
          {
            serialDriver.DeInit();
            return;
          }
        }
      }

      // The port is closed first; with reset on the state then stays where it is for
      // modemResetTimeout ms before Initial fires again, which is the second Initial the other
      // waiters expect.
      serialDriver.DeInit();

      if (resetAfterDisconnect)
      {
        Logger.Log.DebugFormat("GSMDriver3 # DeInit # Waiting {0} ms.", modemResetTimeout);
        Thread.Sleep(modemResetTimeout);
        Logger.Log.Debug("GSMDriver3 # DeInit # Modem resetted.");
        changeState(State.Initial);
      }
    }

    public bool Connected
    {
      // True only in Connected, not while dialing or tearing down.
      get { return state == State.Connected; }
    }

    public int ReadInterval
    {
      get { return readInterval; }
      set { readInterval = value; }
    }

    /// <summary>
    /// When not connected it waits up to readTimeout for Initial, and with reset on up to
    /// modemResetTimeout for the second Initial, so a teardown in progress can finish; it then
    /// throws DriverUninitializedException whether or not the waits succeeded.
    /// </summary>
    public string Receive()
    {
      if (state != State.Connected)
      {
        Logger.Log.WarnFormat("GSMDriver3 # Receive # State is not 'Connected'. Current state is {0}", state);

        Logger.Log.Debug("GSMDriver3 # Receive # Waiting inital state");
        AutoResetEvent waiter = new AutoResetEvent(false);
        StateChangedHandler initialHandler = null;

        initialHandler = new StateChangedHandler((os, ns) =>
        {
          State2Initial -= initialHandler;
          waiter.Set();
        });

        State2Initial += initialHandler;
        if (waiter.WaitOne(readTimeout))
        {
          Logger.Log.Debug("GSMDriver3 # Receive # State = Initial");

          if (resetAfterDisconnect)
          {
            Logger.Log.Debug("GSMDriver3 # Receive # Waiting inital state again");
            State2Initial += initialHandler;
            if (waiter.WaitOne(modemResetTimeout))
              Logger.Log.Debug("GSMDriver3 # Receive # State = Initial");
            else
              Logger.Log.Debug("GSMDriver3 # Receive # State != Initial");
          }
        }
        else
        {
          Logger.Log.Debug("GSMDriver3 # Receive # State != Initial");
        }

        throw new DriverUninitializedException();
      }

      return serialDriver.Receive();
    }

    /// <summary>
    /// Unlike the parameterless overload, this and ReceiveUntilContains go straight to the serial
    /// driver without checking state.
    /// </summary>
    public string Receive(int length)
    {
      return serialDriver.Receive(length);
    }

    public string ReceiveUntilContains(string[] entries, out int index)
    {
      return serialDriver.ReceiveUntilContains(entries, out index);
    }

    /// <summary>
    /// When not connected it runs the same wait-then-throw sequence as Receive before any data is
    /// sent.
    /// </summary>
    public void Send(string message)
    {
      if (state != State.Connected)
      {
        Logger.Log.WarnFormat("GSMDriver3 # Send # State is not 'Connected'. Current state is {0}", state);

        Logger.Log.Debug("GSMDriver3 # Send # Waiting inital state");
        AutoResetEvent waiter = new AutoResetEvent(false);
        StateChangedHandler initialHandler = null;

        initialHandler = new StateChangedHandler((os, ns) =>
        {
          State2Initial -= initialHandler;
          waiter.Set();
        });

        State2Initial += initialHandler;
        if (waiter.WaitOne(readTimeout))
        {
          Logger.Log.Debug("GSMDriver3 # Send # State = Initial");

          if (resetAfterDisconnect)
          {
            Logger.Log.Debug("GSMDriver3 # Send # Waiting inital state again");
            State2Initial += initialHandler;
            if (waiter.WaitOne(modemResetTimeout))
              Logger.Log.Debug("GSMDriver3 # Send # State = Initial");
            else
              Logger.Log.Debug("GSMDriver3 # Send # State != Initial");
          }
        }
        else
        {
          Logger.Log.Debug("GSMDriver3 # Send # State != Initial");
        }

        throw new DriverUninitializedException();
      }

      serialDriver.Send(message);
    }

    /// <summary>
    /// Raised from changeState each time state enters Initial from a different state.
    /// </summary>
    public event ConnectionLostHandler ConnectionLost;

    #endregion
  }
}
