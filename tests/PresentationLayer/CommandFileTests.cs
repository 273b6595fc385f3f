using System.Diagnostics;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Tests.CommunicationUnit;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands;
using CuSettings = global::CommunicationUnit.Properties.Settings;

namespace Tests.PresentationLayer
{
    /// <summary>
    /// The command files that the presentation layer's commands load, run through the real Runner
    /// over LAN against the device stand-in, and the connection that its DeviceConnection holds. The
    /// settings are set in memory and put back afterwards.
    /// </summary>
    public class CommandFileTests
    {
        private static readonly string[] Keys = { "CommunicationType", "LANServerIP", "LANServerPort", "Password", "ReadInterval", "CommunicationDelay" };

        private Process device;
        private string[] saved;

        [OneTimeSetUp]
        public void StartDevice()
        {
            int devicePort = LanRunnerTests.FreePort();
            device = LanRunnerTests.StartDevice(devicePort);

            saved = Keys.Select(key => (string)CuSettings.Default[key]).ToArray();
            string[] values = { "LAN", "127.0.0.1", devicePort.ToString(), "00000000", "20", "10" };
            for (int i = 0; i < Keys.Length; i++)
            {
                CuSettings.Default[Keys[i]] = values[i];
            }
        }

        [OneTimeTearDown]
        public void StopDevice()
        {
            for (int i = 0; i < Keys.Length; i++)
            {
                CuSettings.Default[Keys[i]] = saved[i];
            }
            device.Kill();
        }

        [Test]
        public void EachCommandFileGetsNoErrorAnswer()
        {
            try
            {
                string folder = Path.Combine(TestContext.CurrentContext.TestDirectory, "Commands", "xml");
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    var answers = Runner.Instance.Execute(file);
                    Assert.IsNotEmpty(answers, file);
                    foreach (var answer in answers)
                    {
                        StringAssert.StartsWith("Result=OK", answer.Value.ToOutMessage(), Path.GetFileName(file) + ": " + answer.Key);
                    }
                }
            }
            finally
            {
                // reconnect.xml leaves a held connection; --disconnect also gives the connection back to the Runner.
                Runner.Instance.Execute(new[] { "--disconnect" });
            }
        }

        [Test]
        public void DisposedDeviceConnectionLeavesTheDeviceDisconnected()
        {
            using (new DeviceConnection())
            {
                Assert.IsTrue(((IsConnectedCommandAnswer)Runner.Instance.Execute(new[] { "--is-connected" }).Single()).Connected);
            }

            Assert.IsFalse(((IsConnectedCommandAnswer)Runner.Instance.Execute(new[] { "--is-connected" }).Single()).Connected);
        }
    }
}
