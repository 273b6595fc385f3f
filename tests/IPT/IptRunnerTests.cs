using System.Diagnostics;
using System.Linq;
using NUnit.Framework;
using Tests.CommunicationUnit;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;
using CuSettings = global::CommunicationUnit.Properties.Settings;

namespace Tests.IPT
{
    /// <summary>
    /// CU jobs through the real Runner over IP-T (IPTelemetryDriver2) and IP-T-OLD
    /// (IPTelemetryDriver), the IP-T master stand-in and the device stand-in. The settings are
    /// set in memory and put back afterwards.
    /// </summary>
    public class IptRunnerTests
    {
        private static readonly string[] Keys = { "CommunicationType", "IPTMasterIP", "IPTMasterPort", "IPTUserName", "IPTPassword", "IPTDialNumber", "Password" };
        private Process device;
        private IptTests.MasterProcess master;
        private string[] saved;

        [OneTimeSetUp]
        public void StartStandIns()
        {
            int devicePort = LanRunnerTests.FreePort();
            device = LanRunnerTests.StartDevice(devicePort);
            master = new IptTests.MasterProcess("User=cu-gate", "Password=cu-pw", "Number.500=127.0.0.1:" + devicePort);
            saved = Keys.Select(key => (string)CuSettings.Default[key]).ToArray();
        }

        [OneTimeTearDown]
        public void StopStandIns()
        {
            for (int i = 0; i < Keys.Length; i++)
            {
                CuSettings.Default[Keys[i]] = saved[i];
            }
            master.Dispose();
            device.Kill();
        }

        private Answer Run(string type, string password, params string[] args)
        {
            string[] values = { type, "127.0.0.1", master.Port.ToString(), "cu-gate", password, "500", "00000000" };
            for (int i = 0; i < Keys.Length; i++)
            {
                CuSettings.Default[Keys[i]] = values[i];
            }
            return Runner.Instance.Execute(args).Single();
        }

        [TestCase("IP-T")]
        [TestCase("IP-T-OLD")]
        public void ReadAndWriteWithReadBack(string type)
        {
            Assert.IsInstanceOf<ReadDateAnswer>(Run(type, "cu-pw", "--read-date"));
            Assert.IsInstanceOf<OkAnswer>(Run(type, "cu-pw", "--write-time", "Time=12:34:56"));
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
    }
}
