/*
 * Drives MessageHandler, SimSClientDevIPT and SimSClientDev against one of two masters. One is a
 * MasterSide listener, where the test reads each newline-ended ASCII frame and writes the replies
 * itself. The other is a MasterProcess running the IP-T master program, whose output lines are
 * queued for WaitFor. MessageHandler keeps IP-T flags in static state, so tests log out and wait
 * for IPTClosed before ending; the shared LogIn, LogOut and LoggedInDevice helpers pair each login
 * request with a success response. Two tests post commands through MessagePathTests.ControllerNode
 * and wait for the handler's notifications.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using NUnit.Framework;
using CommonData;
using MUCCfgMsgHandler;
using SimSClient;
using Tests.MUCCfgMsgHandler;

namespace Tests.IPT
{
    /// <summary>
    /// MessageHandler's IP-T and TSC links (SimSClientDevIPT, SimSClientDev, the TSC3 replacement)
    /// against the IP-T master stand-in or the test in the master's place.
    /// </summary>
    public class IptTests
    {
        /// <summary>The test in the IP-T master's place: one connection, frame by frame.</summary>
        private class MasterSide : IDisposable
        {
            /// <summary>
            /// Port 0: the system picks the port, which Port reads back.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The one accepted connection, set by the first Expect, so Send can only follow an
            /// Expect.
            /// </summary>
            private TcpClient peer;
            private StreamReader reader;

            public MasterSide()
            {
                listener.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
            }

            /// <summary>The next frame, which must be of the given type.</summary>
            public string Expect(string type)
            {
                // The first Expect blocks in AcceptTcpClient until the code under test connects;
                // later calls reuse that connection and reader.
                if (peer == null)
                {
                    peer = listener.AcceptTcpClient();
                    // Makes ReadLine fail after 5 s instead of hanging when an expected frame
                    // never comes.
                    peer.ReceiveTimeout = 5000;
                    reader = new StreamReader(peer.GetStream(), Encoding.ASCII);
                }
                string frame = reader.ReadLine();
                // A frame starts with its type name and a space, e.g. "IptPublicLoginRequest 0
                // User=..."; the space keeps a type from matching a longer name that begins with
                // it.
                StringAssert.StartsWith(type + " ", frame);
                return frame;
            }

            public void Send(string frame)
            {
                // Each frame ends with a newline, the same delimiter ReadLine splits on for
                // incoming frames.
                byte[] bytes = Encoding.ASCII.GetBytes(frame + "\n");
                peer.GetStream().Write(bytes, 0, bytes.Length);
            }

            public void Dispose()
            {
                if (peer != null)
                    peer.Close();
                listener.Stop();
            }
        }

        /// <summary>The IP-T master stand-in, started on a free port of 127.0.0.1.</summary>
        internal class MasterProcess : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Filled by the reader thread with every output line after the first one; WaitFor
            /// takes lines from it.
            /// </summary>
            private readonly BlockingCollection<string> output = new BlockingCollection<string>();
            public readonly int Port;

            public MasterProcess(params string[] settings)
            {
                string exe = Path.Combine(Root(), "stubs", "IptMaster", "bin", "Debug", "IptMaster.exe");
                // Port=0 asks the master for a free port; the settings follow as separate
                // Key=Value arguments.
                process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" Port=0 " + string.Join(" ", settings))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // The first output line ends with the port after its last ':', so a line ending in
                // ":40123" gives 40123.
                string listening = process.StandardOutput.ReadLine();
                Port = int.Parse(listening.Substring(listening.LastIndexOf(':') + 1));
                // Reading on a background thread keeps the pipe drained and lets WaitFor wait with
                // a timeout.
                new Thread(() =>
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null) output.Add(line);
                }) { IsBackground = true }.Start();
            }

            /// <summary>Waits until the master prints a line that starts with the text.</summary>
            public void WaitFor(string start)
            {
                string line;
                // Takes lines in order and drops those that do not match, each take waiting up to
                // 5 s; dropped lines are gone for later WaitFor calls.
                do Assert.IsTrue(output.TryTake(out line, 5000), "master printed no " + start);
                while (!line.StartsWith(start));
            }

            public void Dispose()
            {
                process.Kill();
            }
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time; two levels above
        /// tests/IPT is the directory that holds stubs.
        /// </summary>
        internal static string Root([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
        }

        [Test]
        public void MasterRequestsAreAnsweredAfterPublicLogin()
        {
            // The handler's close clears MessageHandler's static IP-T flags, so the test waits for it
            // before the next test logs in.
            ManualResetEvent closed = new ManualResetEvent(false);
            using (MasterSide master = new MasterSide())
            {
                MessageHandler handler = new MessageHandler();
                handler.IPTClosed += name => closed.Set();
                ManualResetEvent loggedIn = new ManualResetEvent(false);
                handler.IPTLogedIn += (success, name) => { if (success && name == "req-gate") loggedIn.Set(); };
                // The login must produce IptPublicLoginRequest with this user and password, which
                // the next line checks word for word.
                handler.IPT_LogIn("req-gate", "pw", "127.0.0.1", master.Port, iProtocolUsage.IP_Cmd_SSL, iProtocolUsage.IPT_Public);
                Assert.AreEqual("IptPublicLoginRequest 0 User=req-gate Password=pw", master.Expect("IptPublicLoginRequest"));
                // response=1 accepts the login, after which IPTLogedIn reports success for
                // req-gate.
                master.Send("IptPublicLoginResponse 0 response=1 watchdogTime=1");
                Assert.IsTrue(loggedIn.WaitOne(5000));
                Assert.IsTrue(MessageHandler.Is_IPTMasterConnected());

                // Requests that start on the master's side; each response must carry the request's
                // sequence number (9, 10, 11, 12) back.
                master.Send("IptDeviceIdentifierRequest 9");
                Assert.AreEqual("IptDeviceIdentifierResponse 9 deviceID=DNT3128", master.Expect("IptDeviceIdentifierResponse"));
                master.Send("IptDeviceFirmwareRequest 10");
                Assert.AreEqual("IptDeviceFirmwareResponse 10 version=1111", master.Expect("IptDeviceFirmwareResponse"));
                master.Send("IptIPStatisticRequest 11 cmd=0");
                Assert.AreEqual("IptIPStatisticResponse 11 response=1 IP_RX=654321 IP_TX=123456", master.Expect("IptIPStatisticResponse"));
                master.Send("IptProtocolVersionRequest 12");
                // Only the frame start, with sequence number 12, is checked.
                master.Expect("IptProtocolVersionResponse 12");
                handler.IPT_Logout("req-gate");
            }
            // The result of the wait is not asserted; the test ends after at most 5 s either way.
            closed.WaitOne(5000);
        }

        [Test]
        public void PushChannelCarriesDataThroughMessages()
        {
            MessageHandler handler;
            MessagePathTests.ControllerNode app = MessagePathTests.ControllerNode.StartWithHandler(out handler);
            long opened = 0;
            // Response times channel: response=1 with channelNumber=7 gives 7, so opened reaches 7
            // only for a successful open of channel 7.
            CommonInterface.IPTOnPushChannelOpenResponseDelegate onOpened = (name, response, count, status, source, channel) => opened = response * channel;
            CommonInterface.OnIPTPushChannelOpenResponse += onOpened;
            using (MasterSide master = new MasterSide())
            {
                try
                {
                    // sData carries the gate name and sData1 the password; the message goes to the
                    // node named "handler".
                    app.PostMsg(new Msg(eCommandID.Cmd_IPT_Login) { IP = "127.0.0.1", Port = master.Port, sData = "push-gate", sData1 = "pw" }, "handler");
                    master.Expect("IptPublicLoginRequest");
                    master.Send("IptPublicLoginResponse 0 response=1 watchdogTime=1");
                    // The login notification's bData is its success flag.
                    Assert.IsTrue(app.Next(eCommandID.Ntf_IPT_Login).bData);

                    app.PostMsg(new Msg(eCommandID.Cmd_IPT_PushTargetRegisterRequest) { sData = "push-gate", sData1 = "target" }, "handler");
                    Assert.AreEqual("IptPushTargetRegisterRequest 1 targetName=target maxPacketSize=65500 maxWindowSize=1", master.Expect("IptPushTargetRegisterRequest"));
                    master.Send("IptPushTargetRegisterResponse 1 response=1 channelNumber=0");
                    // The registration notification's iData must be 1, matching response=1 in the
                    // frame just sent.
                    Assert.AreEqual(1, app.Next(eCommandID.Ntf_IPT_PushTargetRegisterResponse).iData);
                    Assert.IsTrue(CommonInterface.Is_IPTPushTargetRegistered);

                    // The channel's packet size of 4 splits the 6 bytes into two blocks; the second
                    // waits for the response to the first.
                    CommonInterface.IPTPushChannelOpenRequest("push-gate", "target");
                    Assert.AreEqual("IptPushChannelOpenRequest 2 ackTimeout=30 targetName=target account=push-gate number=1 version=1.001 deviceId=DNT3128",
                        master.Expect("IptPushChannelOpenRequest"));
                    master.Send("IptPushChannelOpenResponse 2 response=1 targetCount=1 status=0 maxPacketSize=4 maxWindowSize=1 dataSourceId=3 channelNumber=7");
                    // The open response is handled asynchronously, so the value is polled every 50
                    // ms for up to 5 s.
                    Assert.That(() => opened, Is.EqualTo(7).After(5000, 50));
                    Assert.IsTrue(CommonInterface.Is_IPTPushChannelOpened);
                    // Marks IP-T as the current connection source before device data is posted;
                    // finally sets it back to UNKNOWN, since the value is static.
                    CommonResources.CurrentConnectionSource = eConnectionSource.IPT;
                    app.PostMsg(new Msg(eCommandID.Cmd_IPTDevData) { sData = "push-gate", dataBlock = Encoding.ASCII.GetBytes("ABCDEF") }, "handler");
                    // The first block holds the first 4 of the 6 bytes, "ABCD" as hex 41424344.
                    Assert.AreEqual("IptPushDataTransferRequest 3 status=1 blockNumber=1 channelNumber=7 dataSourceId=7 ArraySize=4 dataBlock=41424344",
                        master.Expect("IptPushDataTransferRequest"));
                    master.Send("IptPushDataTransferResponse 3 response=1 status=1 blockNumber=1 channelNumber=7 dataSourceId=7");
                    Assert.AreEqual("IptPushDataTransferRequest 4 status=1 blockNumber=2 channelNumber=7 dataSourceId=7 ArraySize=2 dataBlock=4546",
                        master.Expect("IptPushDataTransferRequest"));
                    master.Send("IptPushDataTransferResponse 4 response=1 status=1 blockNumber=2 channelNumber=7 dataSourceId=7");

                    // Data and a close of the channel from the master's side are answered.
                    master.Send("IptPushDataTransferRequest 20 status=0 blockNumber=1 channelNumber=7 dataSourceId=3 ArraySize=2 dataBlock=4849");
                    Msg pushed = app.Next(eCommandID.Ntf_IPT_ReceivedPushData);
                    // The hex block 4849 must arrive as the bytes 0x48 0x49, with iData1 carrying
                    // the data source id 3.
                    CollectionAssert.AreEqual(new byte[] { 0x48, 0x49 }, pushed.dataBlock);
                    Assert.AreEqual(3, pushed.iData1);
                    Assert.AreEqual("IptPushDataTransferResponse 20 response=1 status=0 blockNumber=1 channelNumber=7 dataSourceId=3",
                        master.Expect("IptPushDataTransferResponse"));
                    master.Send("IptPushChannelCloseRequest 21 PushChannelNumber=7");
                    Assert.AreEqual("IptPushChannelCloseResponse 21 PushChannelNumber=7 response=1", master.Expect("IptPushChannelCloseResponse"));
                    // The response goes out before the handler hears of the close.
                    Assert.That(() => CommonInterface.Is_IPTPushChannelOpened, Is.False.After(5000, 50));
                }
                finally
                {
                    CommonResources.CurrentConnectionSource = eConnectionSource.UNKNOWN;
                    CommonInterface.OnIPTPushChannelOpenResponse -= onOpened;
                    // Logs out the gate, then stops the handler and the node.
                    handler.IPT_Logout("push-gate");
                    handler.Stop();
                    app.Stop();
                }
            }
        }

        /// <summary>Logs the handler in as the gate, with the watchdog time given in the response.</summary>
        private static void LogIn(MessageHandler handler, MasterSide master, string gate, int watchdogTime)
        {
            ManualResetEvent loggedIn = new ManualResetEvent(false);
            // Handlers are added on each call and never removed, so the name check keeps handlers
            // from earlier logins from setting this call's event.
            handler.IPTLogedIn += (success, name) => { if (success && name == gate) loggedIn.Set(); };
            handler.IPT_LogIn(gate, "pw", "127.0.0.1", master.Port, iProtocolUsage.IP_Cmd_SSL, iProtocolUsage.IPT_Public);
            master.Expect("IptPublicLoginRequest");
            // watchdogTime comes from the caller, so 0 can be tested as well as 1.
            master.Send("IptPublicLoginResponse 0 response=1 watchdogTime=" + watchdogTime);
            Assert.IsTrue(loggedIn.WaitOne(5000), gate + " is not logged in");
        }

        /// <summary>Logs the gate out and waits for its close, which clears MessageHandler's static IP-T flags.</summary>
        private static void LogOut(MessageHandler handler, string gate)
        {
            ManualResetEvent closed = new ManualResetEvent(false);
            handler.IPTClosed += name => { if (name == gate) closed.Set(); };
            handler.IPT_Logout(gate);
            // The wait is not asserted; after 5 s the test goes on even without IPTClosed.
            closed.WaitOne(5000);
        }

        /// <summary>A device object logged in (public login) to the test in the master's place.</summary>
        private static SimSClientDevIPT LoggedInDevice(MasterSide master)
        {
            SimSClientDevIPT device = new SimSClientDevIPT();
            // The next line checks the public login request; the response with response=1 logs the
            // device in.
            device.SCD_IPT_Public_LogIn("127.0.0.1", master.Port, "dev-gate", "pw", "ID");
            master.Expect("IptPublicLoginRequest");
            master.Send("IptPublicLoginResponse 0 response=1 watchdogTime=1");
            return device;
        }

        [Test]
        public void LoginWithoutWatchdogTimeSucceeds()
        {
            MessageHandler handler = new MessageHandler();
            using (MasterSide master = new MasterSide())
            {
                // A login response with watchdogTime=0 must still log the gate in.
                LogIn(handler, master, "nowdt-gate", 0);
                Assert.IsTrue(MessageHandler.Is_IPTMasterConnected());
                LogOut(handler, "nowdt-gate");
            }
        }

        [TestCase(0)]
        [TestCase(40000)]
        public void TscLoginSucceedsWithWatchdogTime(int wdt)
        {
            using (MasterSide master = new MasterSide())
            {
                SimSClientDev device = new SimSClientDev();
                // TSC login frames are LOGINRQU and LOGINRSP; SuccessFlag=0 with either wdt value
                // must set bLogInStatus.
                device.SCD_LogIn("127.0.0.1", master.Port, "tsc-wdt", "pw", "ID");
                master.Expect("LOGINRQU");
                master.Send("LOGINRSP 0 SuccessFlag=0 wdt=" + wdt);
                Assert.That(() => device.opt.bLogInStatus, Is.True.After(5000, 50));
                device.SCD_LogOutAndClose();
            }
        }

        [Test]
        public void TwoGatesInOneHandlerOpenThePushChannelOnce()
        {
            MessageHandler handler = new MessageHandler();
            using (MasterSide first = new MasterSide())
            using (MasterSide second = new MasterSide())
            {
                // Both gates log in on one handler, each to its own master side.
                LogIn(handler, first, "first-gate", 1);
                LogIn(handler, second, "second-gate", 1);
                // The push channel is opened on the second gate only, so only the second master
                // side sees the request.
                CommonInterface.IPTPushChannelOpenRequest("second-gate", "target");
                second.Expect("IptPushChannelOpenRequest");
                // The next frame is the answer to this request, not a second open request.
                second.Send("IptDeviceIdentifierRequest 9");
                second.Expect("IptDeviceIdentifierResponse");
                LogOut(handler, "first-gate");
                LogOut(handler, "second-gate");
            }
        }

        [Test]
        public void PushTargetIsDeregisteredWithoutClientLink()
        {
            MessageHandler handler;
            MessagePathTests.ControllerNode app = MessagePathTests.ControllerNode.StartWithHandler(out handler);
            using (MasterSide master = new MasterSide())
            {
                try
                {
                    // Logged in with watchdogTime 1 before any push target command is posted.
                    LogIn(handler, master, "dereg-gate", 1);
                    app.PostMsg(new Msg(eCommandID.Cmd_IPT_PushTargetRegisterRequest) { sData = "dereg-gate", sData1 = "target" }, "handler");
                    master.Expect("IptPushTargetRegisterRequest");
                    master.Send("IptPushTargetRegisterResponse 1 response=1 channelNumber=0");
                    // Polled because registration is reported from the handler's thread.
                    Assert.That(() => CommonInterface.Is_IPTPushTargetRegistered, Is.True.After(5000, 50));

                    app.PostMsg(new Msg(eCommandID.Cmd_IPT_PushTargetDeregisterRequest) { sData = "dereg-gate", sData1 = "target" }, "handler");
                    // The deregister request carries sequence 2, after the register's 1, and the
                    // target name given in sData1.
                    Assert.AreEqual("IptPushTargetDeregisterRequest 2 targetName=target", master.Expect("IptPushTargetDeregisterRequest"));
                    master.Send("IptPushTargetDeregisterResponse 2 response=1 targetName=target");
                    Assert.That(() => CommonInterface.Is_IPTPushTargetRegistered, Is.False.After(5000, 50));
                }
                finally
                {
                    LogOut(handler, "dereg-gate");
                    handler.Stop();
                    app.Stop();
                }
            }
        }

        [Test]
        public void IncomingCallIsAcceptedAgainAfterLocalDisconnect()
        {
            MessageHandler handler = new MessageHandler();
            using (MasterSide master = new MasterSide())
            {
                LogIn(handler, master, "call-gate", 1);
                // A call from the master's side must be accepted with response=1 and the request's
                // sequence number.
                master.Send("IptConnectionOpenRequest 30 number=1001");
                Assert.AreEqual("IptConnectionOpenResponse 30 response=1", master.Expect("IptConnectionOpenResponse"));
                // The local hang-up must send IptConnectionCloseRequest; the test sends no reply,
                // and a second call must still be accepted.
                handler.IPTDisconnectFromClient("call-gate");
                master.Expect("IptConnectionCloseRequest");
                master.Send("IptConnectionOpenRequest 31 number=1001");
                Assert.AreEqual("IptConnectionOpenResponse 31 response=1", master.Expect("IptConnectionOpenResponse"));
                LogOut(handler, "call-gate");
            }
        }

        [Test]
        public void FilePushCarriesTheFileBytes()
        {
            string path = Path.GetTempFileName();
            // Bytes 0x80 and 0xFF lie outside ASCII, so the hex 4180FF shows all three bytes pass
            // unchanged.
            File.WriteAllBytes(path, new byte[] { 0x41, 0x80, 0xFF });
            using (MasterSide master = new MasterSide())
            {
                SimSClientDevIPT device = LoggedInDevice(master);
                int seq = 0;
                device.SCD_IPT_PushChannelOpenRequest("target", "dev-gate", "1", "1.001", "ID", "30", ref seq);
                master.Expect("IptPushChannelOpenRequest");
                // maxPacketSize=100 shows up as CurrentTargetPaketSize once the response has been
                // handled.
                master.Send("IptPushChannelOpenResponse 1 response=1 targetCount=1 status=0 maxPacketSize=100 maxWindowSize=1 dataSourceId=3 channelNumber=7");
                Assert.That(() => device.CurrentTargetPaketSize, Is.EqualTo(100).After(5000, 50));
                // With a null data array and length 0, the file path is the source of the bytes
                // sent.
                device.SCD_IPT_PushDataTransferReq(null, 0, "7", "7", "1", "1", path);
                StringAssert.Contains(" ArraySize=3 dataBlock=4180FF", master.Expect("IptPushDataTransferRequest"));
                device.SCD_IPT_LogOutAndClose();
            }
            File.Delete(path);
        }

        [Test]
        public void PushBlockWithBadNumberDoesNotHoldBackLaterBlocks()
        {
            using (MasterSide master = new MasterSide())
            {
                SimSClientDevIPT device = LoggedInDevice(master);
                // Block 256 does not fit the byte that carries the block number.
                device.SendPushDataByInterMsgDelay(new byte[] { 1 }, 1, "7", "7", "1", "256", null, 0);
                // Block 2 follows without waiting for any response; it must be the next data frame
                // the master sees.
                device.SendPushDataByInterMsgDelay(new byte[] { 2 }, 1, "7", "7", "1", "2", null, 0);
                StringAssert.Contains(" blockNumber=2 ", master.Expect("IptPushDataTransferRequest"));
                device.SCD_IPT_LogOutAndClose();
            }
        }

        [Test]
        public void TscLoginAndCallThroughSimSClientDev()
        {
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            // A master process this time, routing number 77 to the local listener that plays the
            // device.
            MasterProcess master = new MasterProcess("User=tsc-gate", "Password=pw", "Number.77=127.0.0.1:" + ((IPEndPoint)device.LocalEndpoint).Port);
            MessageHandler handler = new MessageHandler();
            try
            {
                int opened = -1;
                MemoryStream received = new MemoryStream();
                handler.IPTClientOpenResponse += (name, number, state) => opened = state;
                handler.IPTDevReceiveDataWrite += (buff, count, name, number) => received.Write(buff, 0, count);
                // Plain text for both protocol arguments gives the TSC frames; the master's
                // printed LOGINRSP line confirms the login.
                handler.IPT_LogIn("tsc-gate", "pw", "127.0.0.1", master.Port, iProtocolUsage.IP_Cmd_PlainText, iProtocolUsage.IP_Cmd_PlainText);
                master.WaitFor("-> LOGINRSP 0 SuccessFlag=0");
                // Dials 77; the master connects to the listener, and IPTClientOpenResponse must
                // then report state 1.
                handler.IPTConnectToClient("tsc-gate", "", "77");
                using (TcpClient call = device.AcceptTcpClient())
                {
                    call.ReceiveTimeout = 5000;
                    Assert.That(() => opened, Is.EqualTo(1).After(5000, 50));
                    Assert.IsTrue(MessageHandler.Is_IPTClientConnected());

                    handler.IPTSendData("tsc-gate", new byte[] { 0x2F, 0x3F, 0x0D, 0x0A }, 0);
                    byte[] got = new byte[4];
                    // Loops until all 4 bytes have come, since one Read can return fewer.
                    for (int n = 0; n < got.Length; )
                    {
                        n += call.GetStream().Read(got, n, got.Length - n);
                    }
                    CollectionAssert.AreEqual(new byte[] { 0x2F, 0x3F, 0x0D, 0x0A }, got);
                    // The non-ASCII byte 0x80 must reach IPTDevReceiveDataWrite unchanged along
                    // with 6.
                    call.GetStream().Write(new byte[] { 6, 0x80 }, 0, 2);
                    Assert.That(() => received.ToArray(), Is.EqualTo(new byte[] { 6, 0x80 }).After(5000, 50));

                    handler.IPTDisconnectFromClient("tsc-gate");
                    // Read returning 0 shows that the master closed the call to the device after
                    // the local disconnect.
                    Assert.AreEqual(0, call.GetStream().Read(got, 0, 1));
                    // The master hangs up before it answers the handler.
                    Assert.That(() => MessageHandler.Is_IPTClientConnected(), Is.False.After(5000, 50));
                }
            }
            finally
            {
                // Runs even after a failed assertion: logs out, kills the master and stops the
                // listener.
                handler.IPT_Logout("tsc-gate");
                master.Dispose();
                device.Stop();
            }
        }
    }
}
