using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Tests.CommunicationUnit;
using global::CommunicationUnit;
using global::CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands;
using ZenreRia.PresentationLayer.Commands.ReadSettingsCommands;

namespace Tests.PresentationLayer
{
    /// <summary>
    /// The command files that the presentation layer's commands load, run through the real Runner
    /// over LAN against the device stand-in, and the connection that its DeviceConnection holds. The
    /// settings are set in memory and put back afterwards.
    /// </summary>
    public class CommandFileTests
    {
        private Process device;
        private Dictionary<string, string> saved;

        [OneTimeSetUp]
        public void StartDevice()
        {
            int devicePort = LanRunnerTests.FreePort();
            device = LanRunnerTests.StartDevice(devicePort);
            saved = LanRunnerTests.SaveSettings();
            LanRunnerTests.Set("CommunicationType=LAN", "LANServerIP=127.0.0.1", "LANServerPort=" + devicePort, "Password=00000000", "ReadInterval=20", "CommunicationDelay=10");
        }

        [OneTimeTearDown]
        public void StopDevice()
        {
            LanRunnerTests.RestoreSettings(saved);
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

        [Test]
        public void SettingsReadWithSeveralAnswersIsReportedOnce()
        {
            var answers = Runner.Instance.Execute(Path.Combine(TestContext.CurrentContext.TestDirectory, "Commands", "xml", "read_datetime.xml"));
            Assert.AreEqual(2, answers.Count);
            var command = new SettingsRead();
            int received = 0;
            command.SettingsRecieved += (sender, e) => received++;

            command.Receive(answers);

            Assert.AreEqual(1, received);
        }

        private sealed class SettingsRead : ReadSettingsCommandBase
        {
            // What ReadSettings hands to the view thread once the read is done.
            public void Receive(Dictionary<string, Answer> answers)
            {
                OnSettingsRecieved(answers);
            }
        }
    }
}
