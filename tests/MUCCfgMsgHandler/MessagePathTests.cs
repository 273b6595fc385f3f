/*
 * Tests MessageHandler as a message node. A ControllerNode stands in for the application: it posts
 * Cmd_* messages to "handler" through a shared MsgController and queues the Ntf_* replies.
 * LanCommandsGiveNotifications runs connect, send, receive and disconnect against a loopback
 * listener. The modem test links two ptys with socat and runs ModemOnPty in a child mono process,
 * whose printed lines are compared with the expected dial and connect sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using CommonData;
using MUCCfgMsgHandler;
using SerialTemplate;
using Tests.IPT;

namespace Tests.MUCCfgMsgHandler
{
    /// <summary>
    /// MessageHandler driven by Cmd_* messages through the real MsgController, answering with Ntf_*
    /// messages to its ControllerID.
    /// </summary>
    public class MessagePathTests
    {
        /// <summary>The controller node that MessageHandler posts its notifications to.</summary>
        internal class ControllerNode : MsgNode
        {
            /// <summary>
            /// A BlockingCollection lets OnRecvMsg add messages on whatever thread delivers them
            /// while Next waits with a timeout.
            /// </summary>
            private readonly BlockingCollection<Msg> received = new BlockingCollection<Msg>();

            public ControllerNode(string address) : base(address) { }

            /// <summary>This node as "app" and a MessageHandler as "handler", registered with one MsgController and started.</summary>
            public static ControllerNode StartWithHandler(out MessageHandler handler)
            {
                MsgController controller = new MsgController();
                ControllerNode app = new ControllerNode("app");
                // Passing "app" as the controller ID directs the handler's notifications to this
                // node.
                handler = new MessageHandler("handler", "app", controller);
                controller.RegisterMsgNode(app);
                controller.RegisterMsgNode(handler);
                app.Start();
                handler.Start();
                return app;
            }

            public override void OnRecvMsg(Msg msg)
            {
                // Null messages are dropped, so a null from Next always means the timeout ran out.
                if (msg != null) received.Add(msg);
            }

            /// <summary>The next notification, or null when none comes within the timeout.</summary>
            public Msg Next(int timeout)
            {
                Msg msg;
                return received.TryTake(out msg, timeout) ? msg : null;
            }

            /// <summary>The next notification, which must be of the given kind.</summary>
            public Msg Next(eCommandID kind)
            {
                // Waits up to 5000 ms, then fails with the missing kind in the message.
                Msg msg = Next(5000);
                Assert.IsNotNull(msg, "no " + kind);
                Assert.AreEqual(kind, msg.CommandID);
                return msg;
            }
        }

        [Test]
        public void LanCommandsGiveNotifications()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            MessageHandler handler;
            ControllerNode app = ControllerNode.StartWithHandler(out handler);
            try
            {
                // No TLS option is set here, so the plain accept below is expected to succeed.
                app.PostMsg(new Msg(eCommandID.Cmd_Connect_LAN) { IP = "127.0.0.1", Port = port }, "handler");
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    // bData true reports a successful connection, and SourceAddr shows it came
                    // from the handler node.
                    Msg msg = app.Next(5000);
                    Assert.AreEqual(eCommandID.Ntf_Connection_LAN, msg.CommandID);
                    Assert.IsTrue(msg.bData);
                    Assert.AreEqual("handler", msg.SourceAddr);

                    // The JobId given here comes back on the later Ntf_ReceivedData, as asserted
                    // below.
                    app.PostMsg(new Msg(eCommandID.Cmd_LAN_SendData) { IP = "127.0.0.1", JobId = "job1", dataBlock = new byte[] { 1, 2, 3 } }, "handler");
                    byte[] got = new byte[3];
                    for (int n = 0; n < got.Length; )
                    {
                        n += peer.GetStream().Read(got, n, got.Length - n);
                    }
                    CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, got);

                    peer.GetStream().Write(new byte[] { 4, 5 }, 0, 2);
                    msg = app.Next(5000);
                    Assert.AreEqual(eCommandID.Ntf_ReceivedData, msg.CommandID);
                    Assert.AreEqual("job1", msg.JobId);
                    // iData is the byte count; only the first two bytes of dataBlock are compared,
                    // since the block may be longer.
                    Assert.AreEqual(2, msg.iData);
                    CollectionAssert.AreEqual(new byte[] { 4, 5 }, new byte[] { msg.dataBlock[0], msg.dataBlock[1] });

                    // Disconnect takes its address from sData and iData rather than the IP and
                    // Port fields used for connecting.
                    app.PostMsg(new Msg(eCommandID.Cmd_LAN_Disconnect) { sData = "127.0.0.1", iData = port }, "handler");
                    msg = app.Next(5000);
                    Assert.AreEqual(eCommandID.Ntf_LAN_Disconnected, msg.CommandID);
                    Assert.AreEqual(0, peer.GetStream().Read(got, 0, 1));
                }
            }
            finally
            {
                // The handler is stopped before the app, and the listener last, even when an
                // assertion fails.
                handler.Stop();
                app.Stop();
                listener.Stop();
            }
        }

        /// <summary>
        /// The modem job's SerialConnector on one end of a socat pty pair, the test as the modem on
        /// the other. Mono's SerialPort opens a pty only with the pty shim preloaded, so the
        /// connector runs in a child process (ModemOnPty), which prints what it sees.
        /// </summary>
        [Test]
        public void RedialAfterCloseReportsBusyAsFailedDial()
        {
            // A unique temp directory keeps the pty links of parallel or repeated runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "mucmodem-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // socat joins two ptys with links cuA and cuB; raw,echo=0 passes bytes untouched and
            // echoes nothing back.
            Process socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0}/cuA pty,raw,echo=0,link={0}/cuB", dir)) { UseShellExecute = false });
            try
            {
                // Waits up to 5 seconds (50 × 100 ms) for socat to create the cuB link.
                for (int i = 0; i < 50 && !File.Exists(dir + "/cuB"); i++) Thread.Sleep(100);
                // Compiles and runs ModemOnPty under mono with dir as its argument, handing
                // UdpDiscoveryTests.Start the path of libptyshim.so.
                Process helper = UdpDiscoveryTests.Start("mono", UdpDiscoveryTests.CompileHelper(dir, "Tests.MUCCfgMsgHandler.MessagePathTests.ModemOnPty") + " " + dir,
                    Path.Combine(IptTests.Root(), "stubs", "ptyshim", "libptyshim.so"));
                // A hung child is killed after 60 seconds; its partial output then fails the
                // comparison.
                bool exited = helper.WaitForExit(60000);
                if (!exited) helper.Kill();
                // Expected output: both dials send ATDT1 from DialNumber "1". CONNECT gives
                // connected True, and BUSY after reopening gives connected False. Only one event
                // is taken per dial, so no disconnected line appears.
                Assert.AreEqual("dial ATDT1\nconnected True\ndial ATDT1\nconnected False\n", helper.StandardOutput.ReadToEnd());
            }
            finally
            {
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The child process's work: dials twice on dir/cuA, answering CONNECT the first time and,
        /// after the port was closed and opened again, BUSY.
        /// </summary>
        public static int ModemOnPty(string[] args)
        {
            SerialConnector connector = new SerialConnector(new ComStructure { PortName = args[0] + "/cuA", BaudRate = 9600, Parity = Parity.None, DataBits = 8, StopBits = StopBits.One, Handshake = Handshake.None, DialNumber = "1" }, null);
            BlockingCollection<string> events = new BlockingCollection<string>();
            connector.MODEMConnected += (ok, text, port) => events.Add("connected " + ok);
            connector.MODEMDisconnected += port => events.Add("disconnected");
            // A buffer size of 1 keeps reads and writes on the pty from being held in a buffer.
            using (FileStream modem = new FileStream(args[0] + "/cuB", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                foreach (string reply in new[] { "CONNECT\r", "BUSY\r" })
                {
                    connector.CreateAndOpenSerialPort();
                    StringBuilder dial = new StringBuilder();
                    // Collects the connector's dial command up to a newline, or stops at end of
                    // stream (-1).
                    for (int b = modem.ReadByte(); b != '\n' && b >= 0; b = modem.ReadByte()) dial.Append((char)b);
                    Console.WriteLine("dial " + dial);
                    // reply.Length equals the byte count, because the reply is ASCII.
                    modem.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
                    modem.Flush();
                    string seen;
                    // Prints the first event seen, or "none" after 5 seconds.
                    Console.WriteLine(events.TryTake(out seen, 5000) ? seen : "none");
                    // Closing here means the next loop reopens the port, which is the redial the
                    // BUSY case checks.
                    connector.CloseSerialPort();
                }
            }
            return 0;
        }
    }
}
