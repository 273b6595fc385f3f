/*
 * Runs CU jobs through Runner.Instance over both IP-T driver types. An IP-T master process dials
 * number 500 to the device process and number 502 to a listener the tests answer themselves. Dial
 * writes the IP-T settings in memory before each job, and the saved settings go back in
 * OneTimeTearDown. Tests on number 502 drive IPTelemetryDriver directly, accept the call on line,
 * and use HangUp to close it and wait until both the master and the driver have seen the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NUnit.Framework;
using Tests.CommunicationUnit;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;
using global::CommunicationUnit.Drivers;

namespace Tests.IPT
{
    /// <summary>
    /// CU jobs through the real Runner over IP-T (IPTelemetryDriver2) and IP-T-OLD
    /// (IPTelemetryDriver), the IP-T master stand-in and the device stand-in. The settings are
    /// set in memory and put back afterwards.
    /// </summary>
    public class IptRunnerTests
    {
        private Process device;
        private IptTests.MasterProcess master;
        private Dictionary<string, string> saved;
        // The test in the place of the device that number 502 reaches.
        private TcpListener line;

        [OneTimeSetUp]
        public void StartStandIns()
        {
            int devicePort = LanRunnerTests.FreePort();
            device = LanRunnerTests.StartDevice(devicePort);
            line = new TcpListener(IPAddress.Loopback, 0);
            line.Start();
            // The master takes user cu-gate with password cu-pw; number 501 is not among these
            // settings, and the tests expect it to be busy.
            master = new IptTests.MasterProcess("User=cu-gate", "Password=cu-pw", "Number.500=127.0.0.1:" + devicePort,
                "Number.502=127.0.0.1:" + ((IPEndPoint)line.LocalEndpoint).Port);
            // Saved after the processes start; each Dial then overwrites the IP-T keys in memory.
            saved = LanRunnerTests.SaveSettings();
        }

        [OneTimeTearDown]
        public void StopStandIns()
        {
            LanRunnerTests.RestoreSettings(saved);
            master.Dispose();
            device.Kill();
            line.Stop();
        }

        private Answer Run(string type, string password, params string[] args)
        {
            return Dial("500", type, password, args);
        }

        private Answer Dial(string number, string type, string password, params string[] args)
        {
            // Every call overwrites type, master address, login, number and password, so an
            // earlier test's wrong password or other number does not carry over.
            LanRunnerTests.Set("CommunicationType=" + type, "IPTMasterIP=127.0.0.1", "IPTMasterPort=" + master.Port, "IPTUserName=cu-gate",
                "IPTPassword=" + password, "IPTDialNumber=" + number, "Password=00000000", "ReadTimeout=2000");
            // Single() asserts one answer per job; each test passes a single command.
            return Runner.Instance.Execute(args).Single();
        }

        /// <summary>The IP-T-OLD driver, calling number 502, which the test answers on line.</summary>
        private IPTelemetryDriver OldDriver()
        {
            return new IPTelemetryDriver("127.0.0.1", master.Port, "cu-gate", "cu-pw", "502", 2000, 5000, 20);
        }

        /// <summary>The device side hangs up; returns once the driver has logged out.</summary>
        private void HangUp(TcpClient call, IPTelemetryDriver driver)
        {
            call.Close();
            // Waits for the master's own log line for the close, then polls Connected for up to
            // 100 × 50 ms = 5 s; the last 500 ms gives the driver's logout time to finish.
            master.WaitFor("connection closed");
            for (int i = 0; i < 100 && driver.Connected; i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(500);
        }

        private static void Write(TcpClient call, string text)
        {
            // ASCII gives one byte per char, so text.Length is also the byte count.
            call.GetStream().Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
        }

        [TestCase("IP-T")]
        [TestCase("IP-T-OLD")]
        public void ReadAndWriteWithReadBack(string type)
        {
            Assert.IsInstanceOf<ReadDateAnswer>(Run(type, "cu-pw", "--read-date"));
            Assert.IsInstanceOf<OkAnswer>(Run(type, "cu-pw", "--write-time", "Time=12:34:56"));
            // Only hour and minute are checked, since seconds pass between the write and the read.
            StringAssert.StartsWith("12:34:", ((ReadTimeAnswer)Run(type, "cu-pw", "--read-time")).Time);
        }

        [Test]
        public void RefusedLoginGivesConnectionError()
        {
            Assert.IsInstanceOf<EstablishConnectionErrorAnswer>(Run("IP-T", "wrong", "--read-date"));
            // MessageHandler logs out after the refusal; its flags are shared by the other tests.
            master.WaitFor("-> IptPublicLoginResponse 0 response=0");
            master.WaitFor("connection closed");
        }

        [Test]
        public void OldDriverRefusedLoginIsReportedAsSuch()
        {
            StringAssert.Contains("cannot connect to IP-T server", Run("IP-T-OLD", "wrong", "--read-date").ToOutMessage());
            master.WaitFor("-> IptScrambledLoginResponse 0 response=0");
            master.WaitFor("connection closed");
        }

        [Test]
        public void OldDriverBusyNumberGivesConnectionError()
        {
            Assert.IsInstanceOf<EstablishConnectionErrorAnswer>(Dial("501", "IP-T-OLD", "cu-pw", "--read-date"));
        }

        [Test]
        public void OldDriverClosesOnceAfterABusyNumber()
        {
            var watch = Stopwatch.StartNew();
            Dial("501", "IP-T-OLD", "cu-pw", "--read-date");
            // A second hang-up and logout would wait for two replies of up to ReadTimeout each.
            Assert.Less(watch.ElapsedMilliseconds, 4000);
        }

        [Test]
        public void OldDriverReceivesAgainAfterTheCallWasLost()
        {
            IPTelemetryDriver driver = OldDriver();
            try
            {
                driver.Init();
                // The first call is accepted and hung up; Init on the same driver must then dial
                // again and read from the new call.
                HangUp(line.AcceptTcpClient(), driver);
                driver.Init();
                using (TcpClient call = line.AcceptTcpClient())
                {
                    Write(call, "hello\r\n");
                    Assert.AreEqual("hello", driver.Receive());
                }
            }
            finally
            {
                driver.DeInit();
            }
        }

        [Test]
        public void OldDriverReportsALossOnceAfterInitAgain()
        {
            IPTelemetryDriver driver = OldDriver();
            driver.Init();
            TcpClient first = line.AcceptTcpClient();
            // The first call ends before the handler is attached, so only losses after the second
            // Init are counted.
            driver.DeInit();
            first.Close();
            int lost = 0;
            // Interlocked because ConnectionLost can be raised on the driver's own threads.
            driver.ConnectionLost += message => Interlocked.Increment(ref lost);
            driver.Init();
            HangUp(line.AcceptTcpClient(), driver);
            // One "Client was disconnected" and one "Connection was lost".
            Assert.AreEqual(2, lost);
        }

        [Test]
        public void OldDriverFindsAnEntrySplitAcrossTwoChunks()
        {
            IPTelemetryDriver driver = OldDriver();
            try
            {
                driver.Init();
                using (TcpClient call = line.AcceptTcpClient())
                {
                    // "BC" spans two writes sent 300 ms apart, and the text ends with CR LF.
                    Write(call, "AB");
                    Thread.Sleep(300);
                    Write(call, "CD\r\n");
                    int index;
                    Assert.AreEqual("ABCD", driver.ReceiveUntilContains(new[] { "BC" }, out index));
                }
            }
            finally
            {
                driver.DeInit();
            }
        }
    }
}
