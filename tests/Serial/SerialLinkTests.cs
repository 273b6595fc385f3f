using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NUnit.Framework;

namespace Tests.Serial
{
    /// <summary>
    /// CU jobs over the serial and modem links: the CU console runs in a copy of its output folder
    /// (so its settings stay there) with the pty shim preloaded, on one end of a fresh socat pty
    /// pair; the device stand-in, with or without its modem, serves the other end.
    /// </summary>
    public class SerialLinkTests
    {
        /// <summary>
        /// Three folders up from the test output folder; the CU build output and the stubs are both
        /// found from here.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", ".."));

        [TestCase("Serial", null)]
        [TestCase("Serial-OLD", null)]
        [TestCase("Modem", "CONNECT")]
        [TestCase("Modem-OLD", "CONNECT")]
        [TestCase("GSM", "CONNECT")]
        public void WritesTheDateAndReadsItBack(string type, string modem)
        {
            string output = Run(type, modem, "--write-date Date=25.02.06 --read-date");

            Assert.AreEqual(3, Regex.Matches(output, "Result=OK").Count, output);
            // The read comes last, so the output must end with the date just written.
            StringAssert.EndsWith("Date=25.02.06", output.Trim(), output);
        }

        [TestCase("Modem", "NO CARRIER")]
        [TestCase("Modem", "NO ANSWER")]
        [TestCase("GSM", "NO CARRIER")]
        [TestCase("GSM", "NO ANSWER")]
        public void ModemRefusingTheCallGivesTheConnectionError(string type, string modem)
        {
            string output = Run(type, modem, "--read-date");

            StringAssert.Contains("Error=The connection could not be established.", output);
            StringAssert.EndsWith("Message=Connection failed", output.Trim(), output);
        }

        [Test]
        public void GsmDeviceNotAnsweringGivesTheNoAnswerError()
        {
            // The modem still connects, so only the device's answer is expected to be missing.
            string output = Run("GSM", "CONNECT", "DeviceAddress=99999999 --read-date");

            StringAssert.Contains("Error=The device did not answer the request.", output);
        }

        [Test]
        public void ModemRefusingTheCallTwiceGivesTheConnectionErrorTwice()
        {
            // Each --connect is expected to report its own failure, so the output holds
            // Message=Connection failed twice.
            string output = Run("Modem", "NO CARRIER", "--connect --connect");

            Assert.AreEqual(2, Regex.Matches(output, "Message=Connection failed").Count, output);
        }

        /// <summary>
        /// Runs the CU console with the given commands against the device stand-in, behind a modem
        /// answering the dial with the given result unless it is null, and returns what it printed.
        /// </summary>
        private static string Run(string type, string modem, string commands)
        {
            // A fresh folder per run, since --configure leaves its settings in the console's
            // working folder.
            string dir = Path.Combine(Path.GetTempPath(), "serial-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "002_CommunicationUnit", "Start", "bin", "Debug")))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }

            Process socat = null, device = null;
            var log = new StringBuilder();
            try
            {
                // socat makes two linked ptys, with the symlink cuA for the CU and cuB for the
                // device.
                socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0}/cuA pty,raw,echo=0,link={0}/cuB", dir)) { UseShellExecute = false });
                // Waits up to 50 × 100 ms = 5 s for the cuB link to appear.
                for (int i = 0; i < 50 && !File.Exists(dir + "/cuB"); i++)
                {
                    Thread.Sleep(100);
                }

                string deviceArgs = string.Format("\"{0}\" {1}/cuB DialDelay=300", Path.Combine(Root, "stubs", "Device", "bin", "Debug", "Device.exe"), dir);
                device = Process.Start(new ProcessStartInfo("mono", deviceArgs + (modem == null ? "" : " \"Modem=" + modem + "\"")) { UseShellExecute = false, RedirectStandardOutput = true });
                // Device output is gathered into log as it arrives and written to the test output
                // in the finally block, whether the run passes or not.
                device.OutputDataReceived += (sender, line) => log.AppendLine("device: " + line.Data);
                device.BeginOutputReadLine();

                var start = new ProcessStartInfo("mono", "CommunicationUnitConsole.exe --configure CommunicationType=" + type + " SerialPort=" + dir + "/cuA ReadInterval=20 ReadTimeout=2000 Password=00000000 ModemDialNumber=5551234 " + commands)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = dir
                };
                // Only the CU process gets the pty shim preloaded.
                start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs", "ptyshim", "libptyshim.so");
                using (Process cu = Process.Start(start))
                {
                    // Reading starts before the wait, so a full output pipe cannot stall the
                    // console. If it is killed after 90 s, whatever it printed up to then is still
                    // returned.
                    var output = cu.StandardOutput.ReadToEndAsync();
                    if (!cu.WaitForExit(90000))
                    {
                        cu.Kill();
                    }

                    return output.Result;
                }
            }
            finally
            {
                // Device and socat are killed only if they were started and are still running.
                foreach (Process process in new[] { device, socat })
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }

                TestContext.Out.Write(log);

                // Removes the copied folder together with the settings the run wrote into it.
                Directory.Delete(dir, true);
            }
        }
    }
}
