/*
 * Runs command-line jobs and XML jobs through Runner.Instance against a device process that is
 * started once for the fixture on a free loopback port. The CU settings are captured in
 * OneTimeSetUp, overwritten in memory before every test by UseDevice and by the tests' own Set
 * calls, and written back in OneTimeTearDown. The static helpers here are reused by the IP-T
 * runner tests. RunOk counts the "--" options of a command line and demands as many answers
 * starting with "Result=OK", then looks for the expected texts in the joined output. Some tests
 * point LANServerPort at an unused port or at a short-lived listener to force connection errors.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;
using CuSettings = global::CommunicationUnit.Properties.Settings;

namespace Tests.CommunicationUnit
{
    /// <summary>
    /// CU jobs through the real Runner over LAN (LanDriver3) and LAN-OLD (LANDriver2) against the
    /// device stand-in. The settings are set in memory before each test and put back at the end.
    /// </summary>
    public class LanRunnerTests
    {
        /// <summary>
        /// Settings as they were before the fixture ran, captured by SaveSettings and written back
        /// in StopDevice.
        /// </summary>
        private Dictionary<string, string> saved;
        private int port;
        private Process device;

        [OneTimeSetUp]
        public void StartDevice()
        {
            saved = SaveSettings();
            port = FreePort();
            // Started once; every test of the fixture talks to this one process, so values written
            // by one test can be seen by later ones.
            device = StartDevice(port);
        }

        [OneTimeTearDown]
        public void StopDevice()
        {
            RestoreSettings(saved);
            device.Kill();
        }

        [SetUp]
        public void UseDevice()
        {
            // Baseline for every test; tests that need another type, port or password call Set
            // afterwards, which overrides only the keys they name.
            Set("CommunicationType=LAN", "LANServerIP=127.0.0.1", "LANServerPort=" + port, "ReadTimeout=2000", "ReadInterval=20",
                "CommunicationDelay=10", "AbortOnConnectionFailed=True", "SendResetOnStart=False", "Password=00000000", "DeviceAddress=");
        }

        /// <summary>The device stand-in on 127.0.0.1:port, once it listens.</summary>
        internal static Process StartDevice(int port)
        {
            string exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "stubs", "Device", "bin", "Debug", "Device.exe");
            // The device program runs under mono with the port as its argument; standard output is
            // redirected so its first line can be awaited.
            Process device = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the first output line, which is taken as the sign that the device is
            // listening.
            device.StandardOutput.ReadLine();
            // Drains the rest of the output on a background thread so that a full pipe cannot
            // stall the device process.
            new Thread(() => device.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            return device;
        }

        internal static int FreePort()
        {
            // Binding to port 0 lets the system choose; the port is read and the listener stopped,
            // so the returned port has no listener when the caller uses it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>The CU settings as they are now, for RestoreSettings.</summary>
        internal static Dictionary<string, string> SaveSettings()
        {
            // Keys each setting by its name; the cast expects every setting value to be a string.
            return CuSettings.Default.Properties.Cast<SettingsProperty>().ToDictionary(property => property.Name, property => (string)CuSettings.Default[property.Name]);
        }

        internal static void RestoreSettings(Dictionary<string, string> saved)
        {
            foreach (var pair in saved)
            {
                CuSettings.Default[pair.Key] = pair.Value;
            }
        }

        /// <summary>Sets CU settings in memory, each given as "Key=Value".</summary>
        internal static void Set(params string[] pairs)
        {
            foreach (string pair in pairs)
            {
                // Splits at the first '=' only, so a value may itself contain '='; an entry
                // without '=' gives a one-element array and parts[1] throws.
                string[] parts = pair.Split(new[] { '=' }, 2);
                CuSettings.Default[parts[0]] = parts[1];
            }
        }

        private static List<Answer> Run(params string[] args)
        {
            return Runner.Instance.Execute(args);
        }

        /// <summary>
        /// Runs the command line and checks that every answer is OK and that the answers hold the
        /// expected texts, e.g. "Date=24.03.15".
        /// </summary>
        private static List<Answer> RunOk(string[] args, params string[] expected)
        {
            List<Answer> answers = Run(args);
            // Joining the answers' messages with newlines lets an expected text contain a line
            // break, as in "Location=019B\nCellID=6434".
            string output = string.Join("\n", answers.Select(answer => answer.ToOutMessage()));
            // Each argument starting with "--" is one command, so "--write-time", "Time=12:00:00"
            // counts as 1 and needs exactly one message starting with "Result=OK"; the joined
            // output is the failure message.
            Assert.AreEqual(args.Count(arg => arg.StartsWith("--")), answers.Count(answer => answer.ToOutMessage().StartsWith("Result=OK")), output);
            foreach (string text in expected)
            {
                StringAssert.Contains(text, output);
            }
            return answers;
        }

        [Test]
        public void ConnectKeepsTheLinkUntilDisconnect()
        {
            List<Answer> answers = RunOk(new[] { "--connect", "--is-connected", "--read-date", "--disconnect", "--is-connected" });
            // answers[1] and answers[4] are the two --is-connected results, before and after
            // --disconnect.
            Assert.IsTrue(((IsConnectedCommandAnswer)answers[1]).Connected);
            Assert.IsInstanceOf<ReadDateAnswer>(answers[2]);
            Assert.IsFalse(((IsConnectedCommandAnswer)answers[4]).Connected);
        }

        [Test]
        public void ReadsOfDeviceValues()
        {
            RunOk(new[] { "--read-date", "--read-time", "--read-firmware-version", "--read-gsm-firmware-version", "--read-gsm-parameters",
                "--read-gprs-parameters", "--read-booter-version", "--read-dip-status", "--read-status-word", "--read-parameter-checksum",
                "--read-unique-serial-number" },
                "Version=STANDIN_FW_V1.00", "Version=STANDIN_GSM_V1.00", "IMEI=357042000459777", "LocalIP=010.000.000.010",
                "Version=STANDIN_BOOT_V1.00", "Status=1", "StatusWord=", "Checksum=0A1F", "SerialNumber=000012345678");
        }

        [Test]
        public void GsmLocationAndCellIdAreTakenInTheirOrder()
        {
            // Single() also asserts the job gave exactly one answer; the expected text requires
            // Location to come directly before CellID in the output.
            var answer = (ReadGSMParametersAnswer)RunOk(new[] { "--read-gsm-parameters" }, "Location=019B\nCellID=6434").Single();
            Assert.AreEqual("019B", answer.Location);
            Assert.AreEqual("6434", answer.CellId);
        }

        [Test]
        public void ReadsOfConfigurationClasses()
        {
            // Classes 60 and 61 both give ReadClass6xAnswer; the "\n" after StandInNet keeps that
            // text from also matching StandInNet2.
            List<Answer> answers = RunOk(new[] { "--read-class-54", "--read-class-60", "--read-class-61", "--read-class-70", "--read-class-76",
                "--read-class-78", "--read-class-79", "--read-class-82" },
                "SwitchingTime00=06002200", "ProviderName=StandInNet\n", "ProviderName=StandInNet2");
            CollectionAssert.AreEqual(new[] { typeof(ReadClass54Answer), typeof(ReadClass6xAnswer), typeof(ReadClass6xAnswer), typeof(ReadClass70Answer),
                typeof(ReadClass76Answer), typeof(ReadClass78Answer), typeof(ReadClass79Answer), typeof(ReadClass82Answer) }, answers.Select(answer => answer.GetType()));
        }

        [Test]
        public void WritesOfConfigurationClassesAreReadBackAndBadValueIsRefused()
        {
            // The first job writes five classes and the second job reads them back in a new run,
            // so the values must have been kept by the device between runs.
            RunOk(new[] { "--write-class-70", "TargetPort=4100", "--write-class-76", "TargetPort=4101",
                "--write-class-78", "DelayBetweenConnectionAttempts=0001000200030004000500060007000800090010",
                "--write-class-79", "PIN=4321", "--write-class-82", "ServerPort1=4200" });
            RunOk(new[] { "--read-class-70", "--read-class-76", "--read-class-78", "--read-class-79", "--read-class-82" },
                "TargetPort=4100", "TargetPort=4101", "DelayBetweenConnectionAttempts=0001000200030004000500060007000800090010", "PIN=4321\n", "ServerPort1=4200");

            // A ten-digit PIN must give IncorrectInputErrorAnswer naming the PIN parameter.
            Answer refused = Run("--write-class-79", "PIN=1234567890").Single();
            Assert.IsInstanceOf<IncorrectInputErrorAnswer>(refused);
            StringAssert.Contains("Invalid value of the parameter PIN", refused.ToOutMessage());
        }

        [TestCase("LAN")]
        [TestCase("LAN-OLD")]
        public void WritesOfDateTimeAndPinAreReadBack(string type)
        {
            // Runs once per driver type; Set overrides only CommunicationType from the UseDevice
            // baseline.
            Set("CommunicationType=" + type);
            // The closing raw command reads S93, whose reply must contain the PIN written earlier
            // in the same job.
            RunOk(new[] { "--write-date", "Date=25.12.31", "--write-time", "Time=23:59:58", "--write-pin", "PIN=8765",
                "--read-date", "--read-time", "--raw-command", "Command=<SOH>R3<STX>S93()<ETX><BCC>" },
                "Date=25.12.31", "Time=23:59:58", "S93(48765)");
        }

        [Test]
        public void ResetsAndRawCommand()
        {
            // The raw write sets a non-zero status word that the read then shows; the second job's
            // resets must bring it back to all zeros.
            RunOk(new[] { "--raw-command", "Command=<SOH>W1<STX>S70(0000000000000101)(00000000)<ETX><BCC>", "--read-status-word" }, "StatusWord=0000000000000101");
            RunOk(new[] { "--reset-parameters", "--reset-status-word", "--remote-reset", "--read-status-word" }, "StatusWord=0000000000000000");
        }

        [Test]
        public void ParameterTransferAloneIsTakenForTheRightPasswordOnly()
        {
            // With the baseline password the lone transfer is OK; after Password changes, the same
            // command must give InvalidP1AnswerErrorAnswer.
            RunOk(new[] { "--transfer-parameters" });
            Set("Password=12345678");
            Assert.IsInstanceOf<InvalidP1AnswerErrorAnswer>(Run("--transfer-parameters").Single());
        }

        [Test]
        public void UnansweredCommandGivesNoAnswerErrorAndTheNextOneConnectsAnew()
        {
            Set("CommunicationType=LAN-OLD");
            // Command=x gets no answer, which gives NoCommandAnswerErrorAnswer, and --read-date
            // must still succeed on a connection made afresh.
            List<Answer> answers = Run("--raw-command", "Command=x", "--read-date");
            Assert.IsInstanceOf<NoCommandAnswerErrorAnswer>(answers[0]);
            Assert.IsInstanceOf<ReadDateAnswer>(answers[1]);
        }

        [Test]
        public void PartialBlockWithLineBreakIsFollowedByTheNextBlock()
        {
            string record = new string('1', 30) + "<CR><LF>" + new string('2', 60);
            RunOk(new[] { "--raw-command", "Command=<SOH>W1<STX>C99(" + record + ")(00000000)<ETX><BCC>" });
            var answer = (RawAnswer)RunOk(new[] { "--raw-command", "Command=<SOH>R1<STX>C99()<ETX><BCC>" }).Single();
            StringAssert.Contains("\u00020040(" + new string('2', 28) + ")\u0003", answer.Data);
        }

        [Test]
        public void RejectedReadOfAWriteLeavesTheNextCommandItsOwnAnswer()
        {
            // No one listens on a freshly freed port, so both commands fail to connect and each
            // gets its own EstablishConnectionErrorAnswer.
            Set("LANServerPort=" + FreePort());
            List<Answer> answers = Run("--write-class-79", "PIN=4321", "--read-date");
            Assert.IsInstanceOf<EstablishConnectionErrorAnswer>(answers[0]);
            Assert.IsInstanceOf<EstablishConnectionErrorAnswer>(answers[1]);
        }

        [Test]
        public void ReadsOfMeterRegisterAndLoadProfile()
        {
            List<Answer> answers = RunOk(new[] { "--read-meter-register", "Address=47110815",
                "--read-meter-load-profile", "Address=47110815", "From=02403160000", "To=02403162359" },
                "1.8.0(000123.4*kWh)\r\n2.8.0(000012.3*kWh)");
            // The load profile data must start at the From value and must not hold the earlier
            // value 02403150000.
            StringAssert.StartsWith("P.01(02403160000)", ((ReadMeterLoadProfileAnswer)answers[1]).Data);
            StringAssert.DoesNotContain("02403150000", ((ReadMeterLoadProfileAnswer)answers[1]).Data);
        }

        [Test]
        public void XmlCommandFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<configuration><class command=\"write-time\"><property name=\"Time\">01:02:03</property></class>"
                + "<class command=\"read-time\"/><class command=\"read-time\"/></configuration>");
            // The file overload returns answers keyed by command name; a repeated command gets a
            // trailing underscore, so the second read-time is "read-time_".
            Dictionary<string, Answer> answers = Runner.Instance.Execute(file);
            File.Delete(file);

            Assert.IsInstanceOf<OkAnswer>(answers["write-time"]);
            Assert.AreEqual("01:02:03", ((ReadTimeAnswer)answers["read-time"]).Time);
            Assert.AreEqual("01:02:03", ((ReadTimeAnswer)answers["read-time_"]).Time);
        }

        [Test]
        public void ImportedClassIsExportedAndRunBack()
        {
            // Import reads the .cnf file into answers, and Export writes them as XML that Execute
            // can run as write commands.
            Answer imported = Runner.Instance.Import(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "CommunicationUnit", "data", "import.cnf")).Single();
            var text = new StringWriter();
            Runner.Instance.Export(new XmlTextWriter(text), new[] { imported });
            var xml = new XmlDocument();
            xml.LoadXml(text.ToString());

            // The exported write-class-79 must succeed, and a fresh read must give the imported
            // properties in any order.
            Assert.IsInstanceOf<OkAnswer>(Runner.Instance.Execute(xml)["write-class-79"]);
            CollectionAssert.AreEquivalent(imported.GetProperties(), Run("--read-class-79").Single().GetProperties());
        }

        [Test]
        public void ImportedEntriesKeepTheirOwnClass()
        {
            IEnumerable<Answer> imported = Runner.Instance.Import(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "CommunicationUnit", "data", "two-classes.cnf"));
            CollectionAssert.AreEqual(new[] { typeof(ReadClass79Answer), typeof(ReadClass82Answer) }, imported.Select(answer => answer.GetType()));
        }

        [Test]
        public void AbortLetsTheRunningCommandEndAndAbortsTheRest()
        {
            // The job runs on a pool thread so that Abort can be called while it runs; the 1 s
            // sleep is meant to land inside --read-date.
            var run = System.Threading.Tasks.Task.Run(() => Run("--read-date", "--read-time"));
            Thread.Sleep(1000);
            Runner.Instance.Abort();

            // Result waits for the job: the running read still finishes and the remaining command
            // is marked aborted.
            Assert.AreEqual(2, run.Result.Count);
            Assert.IsInstanceOf<ReadDateAnswer>(run.Result[0]);
            Assert.IsInstanceOf<CommandAbortedErrorAnswer>(run.Result[1]);
        }

        [Test]
        public void ConfigureStoresValueAndRefusesInvalidOne()
        {
            // --configure writes to the exe's config file, so the file text is saved here and
            // written back in finally.
            string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            string before = File.ReadAllText(file);
            try
            {
                Assert.IsInstanceOf<OkAnswer>(Run("--configure", "ConnectionTimeout=4321").Single());
                Assert.AreEqual("4321", CuSettings.Default.ConnectionTimeout);
                StringAssert.Contains("<value>4321</value>", File.ReadAllText(file));

                Answer refused = Run("--configure", "ConnectionTimeout=soon").Single();
                Assert.IsInstanceOf<IncorrectInputErrorAnswer>(refused);
                StringAssert.Contains("Invalid value of the parameter ConnectionTimeout", refused.ToOutMessage());
                // The refused value leaves the stored 4321 unchanged.
                Assert.AreEqual("4321", CuSettings.Default.ConnectionTimeout);
            }
            finally
            {
                File.WriteAllText(file, before);
            }
        }

        [TestCase("True")]
        [TestCase("False")]
        public void XmlBatchStopsAfterFailedConnectionOnlyWhenAsked(string abort)
        {
            // With AbortOnConnectionFailed True the read-time after the failed connect is aborted;
            // with False it tries on its own and fails to connect.
            Set("LANServerPort=" + FreePort(), "AbortOnConnectionFailed=" + abort);
            var xml = new XmlDocument();
            xml.LoadXml("<configuration><class command=\"read-date\"/><class command=\"read-time\"/></configuration>");

            Dictionary<string, Answer> answers = Runner.Instance.Execute(xml);

            Assert.IsInstanceOf<EstablishConnectionErrorAnswer>(answers["read-date"]);
            Assert.IsInstanceOf(abort == "True" ? typeof(CommandAbortedErrorAnswer) : typeof(EstablishConnectionErrorAnswer), answers["read-time"]);
        }

        [Test]
        public void DroppedConnectionIsReportedAndAbortsTheRest()
        {
            // A peer that accepts and closes: the reset sent on start meets the closed peer, and
            // the request after it fails.
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            // The callback accepts one connection and closes it straight away.
            peer.BeginAcceptSocket(result => peer.EndAcceptSocket(result).Close(), null);
            Set("LANServerPort=" + ((IPEndPoint)peer.LocalEndpoint).Port, "SendResetOnStart=True");
            string lost = null;
            // Kept in a variable so the same delegate can be removed in finally, because
            // Runner.Instance outlives the test.
            ConnectionLostHandler handler = message => lost = message;
            Runner.Instance.ConnectionLost += handler;
            try
            {
                List<Answer> answers = Run("--read-date", "--read-time");

                Assert.IsNotNull(lost);
                Assert.IsInstanceOf<NoRequestAnswerErrorAnswer>(answers[0]);
                Assert.IsInstanceOf<CommandAbortedErrorAnswer>(answers[1]);
            }
            finally
            {
                Runner.Instance.ConnectionLost -= handler;
                peer.Stop();
            }
        }
    }
}
