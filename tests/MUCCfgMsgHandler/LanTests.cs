/*
 * Checks MessageHandler's LAN connection against a loopback TcpListener on a free port, with the
 * test acting as the server. The handler connects, and the test accepts the socket, optionally
 * wrapping it in an SslStream authenticated with a pfx kept beside this source file. Exchange runs
 * one full round trip: connect event, handler-to-server send, server-to-handler receive,
 * disconnect, and end of stream at the server. Handler events set ManualResetEvents that the test
 * thread waits on with 5 second timeouts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using NUnit.Framework;
using MUCCfgMsgHandler;

namespace Tests.MUCCfgMsgHandler
{
    /// <summary>
    /// MessageHandler's LAN job (Lan, LanClient and the TSC3 replacement's raw mode) against a
    /// TcpListener on 127.0.0.1, plain and over TLS.
    /// </summary>
    public class LanTests
    {
        [Test]
        public void LanPathExchangesBytesWithServer()
        {
            // A null certificate selects plain TCP, because Exchange passes serverCert != null as
            // LAN_Connect's third argument.
            Exchange(null);
        }

        [Test]
        public void LanPathExchangesBytesWithServerOverTls()
        {
            // The client authenticates as "MUC" and refuses a name mismatch, but not an untrusted
            // chain: muc-test.pfx is a self-signed certificate for CN=MUC (empty password).
            Exchange(new X509Certificate2(Path.Combine(SourceDirectory(), "muc-test.pfx"), ""));
        }

        [Test]
        public void ResetOfTlsLinkIsReportedAsDisconnect()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ManualResetEvent connectedEvt = new ManualResetEvent(false), closedEvt = new ManualResetEvent(false);
            MessageHandler handler = new MessageHandler();
            handler.LANConnected += (ip, p, ok) => connectedEvt.Set();
            handler.LANDisconnected += (ip, p) => closedEvt.Set();
            try
            {
                // The third argument true asks for a TLS link, matching the server-side handshake
                // below.
                handler.LAN_Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // AuthenticateAsServer blocks until the handshake ends, so the connected event
                    // is only awaited after the client side can have finished.
                    new SslStream(peer.GetStream(), true).AuthenticateAsServer(new X509Certificate2(Path.Combine(SourceDirectory(), "muc-test.pfx"), ""));
                    Assert.IsTrue(connectedEvt.WaitOne(5000));
                    // No linger time: the close resets the link, which fails the handler's pending read.
                    peer.Client.LingerState = new LingerOption(true, 0);
                    peer.Client.Close();
                }
                // The only way this event can fire is the reset, since the handler is never told
                // to disconnect.
                Assert.IsTrue(closedEvt.WaitOne(5000));
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// CallerFilePath fills in this file's compile-time path, so the pfx is found next to the
        /// source rather than the build output.
        /// </summary>
        private static string SourceDirectory([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        private static void Exchange(X509Certificate2 serverCert)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string connected = null, closed = null;
            MemoryStream received = new MemoryStream();
            ManualResetEvent connectedEvt = new ManualResetEvent(false), receivedEvt = new ManualResetEvent(false), closedEvt = new ManualResetEvent(false);
            MessageHandler handler = new MessageHandler();
            handler.LANConnected += (ip, p, ok) => { connected = ip + ":" + p + ":" + ok; connectedEvt.Set(); };
            handler.LANReceiveDataWrite += (buff, count, ip, p) =>
            {
                received.Write(buff, 0, count);
                // Data may arrive in pieces, so it is appended and the event is set only once all
                // 3 bytes are in and the sender matches. For example, chunks of 1 and then 2 bytes
                // set it on the second call.
                if (received.Length >= 3 && ip == "127.0.0.1" && p == port) receivedEvt.Set();
            };
            handler.LANDisconnected += (ip, p) => { closed = ip + ":" + p; closedEvt.Set(); };
            try
            {
                handler.LAN_Connect("127.0.0.1", port, serverCert != null);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // A timeout makes a read throw instead of hanging if the handler never sends.
                    peer.ReceiveTimeout = 5000;
                    Stream stream = peer.GetStream();
                    if (serverCert != null)
                    {
                        // leaveInnerStreamOpen is true, so the socket stream stays usable for the
                        // end-of-stream read at the end.
                        SslStream ssl = new SslStream(stream, true);
                        ssl.AuthenticateAsServer(serverCert);
                        stream = ssl;
                    }
                    Assert.IsTrue(connectedEvt.WaitOne(5000));
                    Assert.AreEqual("127.0.0.1:" + port + ":True", connected);

                    // The payload includes a newline, a zero and 0xFF to show that bytes pass
                    // through unchanged.
                    handler.LANSendData("127.0.0.1", new byte[] { 1, 0x0A, 0, 0xFF }, 0);
                    byte[] got = new byte[4];
                    // Read may return fewer bytes than asked for, so it loops until all 4 have
                    // arrived.
                    for (int n = 0; n < got.Length; )
                    {
                        n += stream.Read(got, n, got.Length - n);
                    }
                    CollectionAssert.AreEqual(new byte[] { 1, 0x0A, 0, 0xFF }, got);

                    stream.Write(new byte[] { 5, 0x0A, 7 }, 0, 3);
                    // Flush pushes the written bytes out, which matters when the stream is the
                    // SslStream.
                    stream.Flush();
                    Assert.IsTrue(receivedEvt.WaitOne(5000));
                    CollectionAssert.AreEqual(new byte[] { 5, 0x0A, 7 }, received.ToArray());

                    handler.LAN_Disconnect("127.0.0.1", port);
                    Assert.IsTrue(closedEvt.WaitOne(5000));
                    Assert.AreEqual("127.0.0.1:" + port, closed);
                    // A read on the underlying socket stream is expected to return 0, meaning the
                    // handler closed the connection after LAN_Disconnect.
                    Assert.AreEqual(0, peer.GetStream().Read(got, 0, 1));
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
