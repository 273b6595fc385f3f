/*
 * Keeps one TCP link to a server through a LanClient, either plain or wrapped in SSL, and reports
 * it through LANConnected, LANDisconnected and LANDataReceived. Outgoing buffers go through the
 * inherited queue: its worker calls OnSendData, which writes with SendData and pushes the
 * keep-alive timer back. The Connected setter starts that timer on connect and stops it on loss;
 * when it fires, an empty buffer is sent. Plain links are driven by LanClient's own connect, close
 * and receive events, while SSL links use SslConReqCallBack, which authenticates and then starts
 * the self-renewing read chain in SslReadCallback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.Security;
using System.Security.Authentication;
using TSC3;
using System.Timers;

namespace MUCCfgMsgHandler
{
    public class Lan : DataQueue
    {
        public delegate void LANConnectDelegate(bool success, TscDevice device);
        public event LANConnectDelegate LANConnected;

        public delegate void LANDisconnectedDelegate(TscDevice device);
        public event LANDisconnectedDelegate LANDisconnected;

        public delegate void LANDataReceivedDelegate(byte[] buff, int count, TscDevice device);
        public event LANDataReceivedDelegate LANDataReceived;

        /// <summary>
        /// Five minutes in milliseconds; the idle time after which the keep-alive fires.
        /// </summary>
        const int holdTCPConnectionOnTimerInterval = 300000;

        private string sServerIP = "";
        private int iServerPort = 26863;

        private LanClient device_ref = null;
        private bool connectionFailed = false;
        private bool _connected;
        private System.Timers.Timer holdTCPConnectionOnTimer = null;     
        public SimSClient.Options opt;
        /// <summary>
        /// Setting true arms the keep-alive and setting false stops it, so every change of link
        /// state must go through this setter rather than _connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                _connected = value;
                if (_connected)
                {
                    enableTimer(holdTCPConnectionOnTimer, holdTCPConnectionOnTimerInterval);
                }
                else
                {
                    disableTimer(holdTCPConnectionOnTimer);
                }
            }
        }
        /// <summary>
        /// Routes the LanClient's connect, close and raw-receive events here; the keep-alive timer
        /// is created disabled and is only enabled through Connected or OnSendData.
        /// </summary>
        public Lan()
            : base("Lan")
        {
            device_ref = new LanClient(false);
            device_ref.OnConnected += new TscDevice.OnConnectDelegate(LAN_Dev_OnConnected);
            device_ref.OnClosed += new TscDevice.OnCloseDelegate(LAN_Dev_OnClosed);
            device_ref.OnRawDataReceive += new TscDevice.OnRawDataReceiveDelegate(device_ref_OnRawDataReceive);
            holdTCPConnectionOnTimer = new System.Timers.Timer();
            holdTCPConnectionOnTimer.Elapsed += new ElapsedEventHandler(HoldTCPConnectionOnTimerHandler);

        }

        /// <summary>
        /// Hands subscribers a fresh array of exactly count bytes rather than buff itself; nothing
        /// is copied when no one is subscribed.
        /// </summary>
        private void device_ref_OnRawDataReceive(TscDevice device, byte[] buff, int count)
        {
            if (LANDataReceived != null)
            {
                byte[] cpyArr = new byte[count];
                Buffer.BlockCopy(buff, 0, cpyArr, 0, count);
                LANDataReceived(cpyArr, count, device_ref);
            }
        }

        /// <summary>
        /// Returns whether the connect was started without throwing, not whether it succeeded; the
        /// outcome arrives later through LANConnected. An address string that IPAddress.Parse
        /// rejects makes it return false.
        /// </summary>
        public bool LAN_ConnectToTcpServer(string ip_, int port_, bool useSSL_)
        {
            bool connectionStatus = true;
            sServerIP = ip_;
            iServerPort = port_;
            device_ref.IsSSL = useSSL_;


            // Plain links use the device's own connect, whose outcome comes back through
            // LAN_Dev_OnConnected.
            if (device_ref.IsSSL == false)
            {
                try
                {
                    device_ref.BeginConnect(IPAddress.Parse(sServerIP), iServerPort);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    connectionStatus = false;
                }
            }
            else  // SSL
            {
                try
                {
                    // A new TcpClient per attempt; device_ref is passed as the async state so
                    // SslConReqCallBack can reach it.
                    device_ref.SSLclient = new TcpClient();
                    device_ref.IP = sServerIP;
                    device_ref.Port = iServerPort;
                    device_ref.SSLclient.BeginConnect(IPAddress.Parse(sServerIP), iServerPort, new AsyncCallback(SslConReqCallBack), device_ref);
                }
                catch
                {
                    connectionStatus = false;
                    if (LANDisconnected != null)
                    {
                        Connected = false;
                        LANDisconnected(device_ref);
                    }
                }
            }

            return connectionStatus;
        }

        /// <summary>
        /// The address and port only overwrite the stored values; the link to close is picked by
        /// IsSSL. LANDisconnected is raised afterwards even when Close threw, and the result is
        /// true only when Close returned.
        /// </summary>
        public bool LAN_DisconnectFromTcpServer(string ip_, int port_)
        {
            bool ret = false;

            sServerIP = ip_;
            iServerPort = port_;

            if (device_ref.IsSSL == false)
            {
                //Disconnect
                try
                {
                    device_ref.Close();
                    ret = true;
                    Connected = false;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    ret = false;
                }
            }
            else
            {
                try
                {
                    device_ref.SSLclient.Close();
                    ret = true;
                    Connected = false;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    ret = false;
                }
            }

            if (LANDisconnected != null)
            {
                Connected = false;
                LANDisconnected(device_ref);
            }

            return ret;
        }


        /// <summary>
        /// Mirrors the plain connect outcome into Connected and LANConnected; as in every handler
        /// here, Connected is only updated when a handler is attached to the event.
        /// </summary>
        void LAN_Dev_OnConnected(TscDevice device, bool success)
        {
            if (LANConnected != null)
            {
                connectionFailed = true;
                Connected = success;
                LANConnected(success, device);

            }
        }

        void LAN_Dev_OnClosed(TscDevice device)
        {
            if (LANDisconnected != null)
            {
                Connected = false;
                LANDisconnected(device_ref);
            }
        }

        /// <summary>
        /// Called from the queue worker. Re-arming an enabled timer by setting its Interval
        /// restarts the 300000 ms count, so the keep-alive only fires after five minutes without a
        /// send.
        /// </summary>
        public override void OnSendData(byte[] DataBuffer, int len)
        {
            SendData(DataBuffer, len);

            enableTimer(holdTCPConnectionOnTimer, holdTCPConnectionOnTimerInterval);
        }
 
        public override void OnPushData(byte[] DataBuffer, int len, string channelNumber, string sourceID,
           string status, string blockNumber, string pathToFileToSend)
        {
            
        }

        /// <summary>
        /// Sends a zero-length buffer through the same path as real data; on SSL that is a Write of
        /// 0 bytes followed by a Flush.
        /// </summary>
        private void HoldTCPConnectionOnTimerHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            byte[] DataBuffer = new byte[0];
            SendData(DataBuffer, DataBuffer.Length);
        }

        /// <summary>
        /// A null timer is ignored, and exceptions from setting Interval or Enabled are swallowed.
        /// </summary>
        private void enableTimer(System.Timers.Timer timer, int timerIntervalValue)
        {
            try
            {
                if (timer != null)
                {
                    timer.Interval = timerIntervalValue;
                    if (!timer.Enabled)
                    {
                        timer.Enabled = true;
                    }
                }
            }
            catch
            {
            }
        }

        private void disableTimer(System.Timers.Timer timer)
        {
            try
            {
                if ((timer != null) && (timer.Enabled))
                {
                    timer.Enabled = false;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Plain links only queue the bytes with WriteQueued and return true when the state is
        /// Queued. SSL links write and flush synchronously, bounded by the 5000 ms write timeout
        /// set at connect; a failed write is reported as a disconnect, and the method returns true
        /// in either case.
        /// </summary>
        public bool SendData(byte[] DataBuffer, int len)
        {

            if (device_ref.IsSSL == false)  // for PC
            {
                xSocket.xClientTCP.QueueState status = device_ref.WriteQueued(DataBuffer, len);
                if (status == xSocket.xClientTCP.QueueState.Queued)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else  // SSL !!!
            {
                try
                {
                    device_ref.sslStream.Write(DataBuffer, 0, len);
                    device_ref.sslStream.Flush();
                }
                catch
                {
                    if (LANDisconnected != null)
                    {
                        Connected = false;
                        LANDisconnected(device_ref);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Runs when the TCP connect finishes. The order is EndConnect, wrap the stream,
        /// authenticate, then start reading; a failure before authentication lands in the outer
        /// catch and reports LANConnected(false).
        /// </summary>
        private void SslConReqCallBack(IAsyncResult ar)
        {
            LanClient device = ar.AsyncState as LanClient;
            TcpClient tcpC = device.SSLclient;

            try  // EndConnect can throw SocketException...
            {
                tcpC.EndConnect(ar);
                device.sslStream = new SslStream(tcpC.GetStream(), false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate),
                    null);
                // 5000 ms limits on synchronous reads and writes, which bound the blocking Write
                // in SendData.
                device.sslStream.ReadTimeout = 5000;
                device.sslStream.WriteTimeout = 5000;
                try
                {
                    // "MUC" is the host name the server certificate is checked against; a mismatch
                    // makes ValidateServerCertificate refuse, and this call then throws
                    // AuthenticationException.
                    device.sslStream.AuthenticateAsClient("MUC");
                    // inform to upper layer
                    if (LANConnected != null)
                    {
                        Connected = true;
                        LANConnected(true, device_ref);
                    }
                }
                catch (AuthenticationException)
                {
                    if (LANConnected != null)
                    {
                        Connected = false;
                        LANConnected(false, device_ref);
                    }
                }

                try
                {
                    // The Lan object, not the device, is the async state, because SslReadCallback
                    // casts it back to Lan.
                    device.sslStream.BeginRead(LanClient.Ssl_recBuff,
                        0, LanClient.Ssl_recBuff.Length,
                        new AsyncCallback(SslReadCallback),
                        this);
                }
                catch
                {
                    if (LANDisconnected != null)
                    {
                        Connected = false;
                        LANDisconnected(device_ref);
                    }
                }

            }
            catch (Exception)
            {
                if (LANConnected != null)
                {
                    Connected = false;
                    LANConnected(false, device_ref);
                }
            }
        }

        /// <summary>
        /// Refuses the server only when its certificate name does not match or no certificate was
        /// sent; every other combination of policy flags returns true.
        /// </summary>
        public static bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch ||
            (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                // Do not allow this client to communicate with unauthenticated servers.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Each completed read copies iRead bytes out of the shared static buffer before starting
        /// the next read, which reuses that buffer. A positive count re-arms the chain and returns;
        /// a zero count still reaches LANDataReceived as an empty array before the disconnect
        /// below.
        /// </summary>
        private static void SslReadCallback(IAsyncResult ar)
        {
            Lan _self = (Lan)ar.AsyncState;
            SslStream sslS = _self.device_ref.sslStream;
            int iRead = -1;
            try
            {
                iRead = sslS.EndRead(ar);
                if (_self.LANDataReceived != null)
                {
                    byte[] cpyArr = new byte[iRead];
                    Buffer.BlockCopy(LanClient.Ssl_recBuff, 0, cpyArr, 0, iRead);
                    _self.LANDataReceived(cpyArr, iRead, _self.device_ref);
                }

                if (iRead != 0)
                {
                    sslS.BeginRead(LanClient.Ssl_recBuff,
                        0, LanClient.Ssl_recBuff.Length, new AsyncCallback(SslReadCallback), _self);
                    return;
                }

            }
            catch (System.Exception)
            {
            }
            // The peer closed the link (a read of 0 bytes) or the read failed (e.g. reset by the
            // peer): both are reported as a disconnect.
            if (_self.LANDisconnected != null)
            {
                _self.Connected = false;
                _self.LANDisconnected(_self.device_ref);
            }
        }
    }
}
