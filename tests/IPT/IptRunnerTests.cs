using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NUnit.Framework;
using Tests.CommunicationUnit;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;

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

        [OneTimeSetUp]
        public void StartStandIns()
        {
            int devicePort = LanRunnerTests.FreePort();
            device = LanRunnerTests.StartDevice(devicePort);
            master = new IptTests.MasterProcess("User=cu-gate", "Password=cu-pw", "Number.500=127.0.0.1:" + devicePort);
            saved = LanRunnerTests.SaveSettings();
        }

        [OneTimeTearDown]
        public void StopStandIns()
        {
            LanRunnerTests.RestoreSettings(saved);
            master.Dispose();
            device.Kill();
        }

        private Answer Run(string type, string password, params string[] args)
        {
            LanRunnerTests.Set("CommunicationType=" + type, "IPTMasterIP=127.0.0.1", "IPTMasterPort=" + master.Port, "IPTUserName=cu-gate",
                "IPTPassword=" + password, "IPTDialNumber=500", "Password=00000000");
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
