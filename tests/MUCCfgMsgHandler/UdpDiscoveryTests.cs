using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using NUnit.Framework;
using CommonData;
using MUCCfgMsgHandler;

namespace Tests.MUCCfgMsgHandler
{
    /// <summary>
    /// UDP discovery through MessageHandler's Cmd_UDP_* messages. UDP_Broadcast sends on every
    /// Ethernet adapter, so it runs only in a child process inside a network namespace that this
    /// test makes (ip netns, veth pair, 10.213.0.1/24 and 10.213.0.2/24), never in the machine's own:
    /// RunInNamespace refuses unless `ip netns identify` names the test's namespace. A socat
    /// responder in the peer namespace answers on port 7259.
    /// </summary>
    public class UdpDiscoveryTests
    {
        private const string Prefix = "mucudp-";
        private const string Peer = "10.213.0.2";

        [Test]
        public void BroadcastReplyComesBackAsNotification()
        {
            string id = Process.GetCurrentProcess().Id.ToString();
            string nsA = Prefix + "a" + id, nsB = Prefix + "b" + id;
            string dir = Path.Combine(Path.GetTempPath(), nsA);
            if (Run("ip", "netns add " + nsA) != 0) Assert.Ignore("ip netns is not permitted here (needs root and iproute2)");
            Process responder = null;
            try
            {
                foreach (string command in new[] { "netns add " + nsB,
                    "link add udp0 netns " + nsA + " type veth peer name udp1 netns " + nsB,
                    "-n " + nsA + " addr add 10.213.0.1/24 dev udp0", "-n " + nsB + " addr add " + Peer + "/24 dev udp1",
                    "-n " + nsA + " link set udp0 up", "-n " + nsB + " link set udp1 up" })
                {
                    Assert.AreEqual(0, Run("ip", command), "ip " + command);
                }
                // Answers the first datagram with "REPLY", sent to port 7259 of its sender.
                responder = Start("ip", "netns exec " + nsB + " socat -d -d -u UDP4-RECVFROM:7259 \"SYSTEM:printf REPLY | socat -u - UDP4-SENDTO\\:$SOCAT_PEERADDR\\:7259\"");
                for (string line = ""; !line.Contains("receiving on"); )
                {
                    line = responder.StandardError.ReadLine();
                    Assert.IsNotNull(line, "socat responder did not start");
                }

                Process helper = Start("ip", "netns exec " + nsA + " mono " + CompileHelper(dir, "Tests.MUCCfgMsgHandler.UdpDiscoveryTests.RunInNamespace") + " " + nsA);
                bool exited = helper.WaitForExit(30000);
                if (!exited) helper.Kill();
                string output = helper.StandardOutput.ReadToEnd();
                Assert.IsTrue(exited, output);
                Assert.AreEqual(0, helper.ExitCode, output);
                StringAssert.Contains("Ntf_UDP_ReceivedData " + Peer + " REPLY", output);
                StringAssert.Contains("udp sockets closed", output);
            }
            finally
            {
                if (responder != null && !responder.HasExited) responder.Kill();
                Run("ip", "netns del " + nsB);
                Run("ip", "netns del " + nsA);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Test, Timeout(20000)]
        public void TakenReceivePortFailsTheConstruction()
        {
            // Another program holds the port without sharing it. The receive port is bound before
            // any adapter is looked at, so nothing else is bound.
            using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                taken.Bind(new IPEndPoint(IPAddress.Loopback, 7259));
                Assert.Throws<SocketException>(() => new UDP_Broadcast());
            }
        }

        /// <summary>
        /// The child process's work, inside namespace args[0]: refuses unless it is there, then
        /// drives UDP discovery through MessageHandler and prints each Ntf_UDP_ReceivedData.
        /// </summary>
        public static int RunInNamespace(string[] args)
        {
            Process identify = Start("ip", "netns identify");
            if (args.Length != 1 || !args[0].StartsWith(Prefix) || identify.StandardOutput.ReadToEnd().Trim() != args[0])
            {
                Console.WriteLine("refused: not inside the test's own network namespace");
                return 2;
            }
            MessageHandler handler;
            MessagePathTests.ControllerNode app = MessagePathTests.ControllerNode.StartWithHandler(out handler);
            app.PostMsg(new Msg(eCommandID.Cmd_UDP_CreateConnection), "handler");
            app.PostMsg(new Msg(eCommandID.Cmd_UDP_SendData) { dataBlock = Encoding.ASCII.GetBytes("HELLO") }, "handler");
            for (Msg msg = app.Next(10000); msg != null; msg = msg.sData == Peer ? null : app.Next(10000))
            {
                Console.WriteLine(msg.CommandID + " " + msg.sData + " " + Encoding.ASCII.GetString(msg.dataBlock));
            }
            app.PostMsg(new Msg(eCommandID.Cmd_UDP_CloseConnection), "handler");
            // The namespace's UDP socket table (/proc/net/udp) is down to its header line once the
            // receiver on 7259 and the senders are closed.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                if (File.ReadAllLines("/proc/net/udp").Length == 1)
                {
                    Console.WriteLine("udp sockets closed");
                    break;
                }
            }
            return 0;
        }

        /// <summary>Makes dir/Helper.exe, which returns what the given static method of this assembly returns for its arguments.</summary>
        internal static string CompileHelper(string dir, string method)
        {
            Directory.CreateDirectory(dir);
            CompilerParameters options = new CompilerParameters(new[] { typeof(UdpDiscoveryTests).Assembly.Location }, Path.Combine(dir, "Helper.exe")) { GenerateExecutable = true };
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "static class P { static int Main(string[] a) { return " + method + "(a); } }");
            Assert.IsFalse(compiled.Errors.HasErrors, "helper did not compile");
            return options.OutputAssembly;
        }

        /// <summary>Starts the command with this assembly's folder on MONO_PATH and, when given, a library preloaded.</summary>
        internal static Process Start(string file, string arguments, string preload = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(UdpDiscoveryTests).Assembly.Location);
            if (preload != null) info.EnvironmentVariables["LD_PRELOAD"] = preload;
            return Process.Start(info);
        }

        /// <summary>Runs a command to its end and returns its exit code, -1 when it cannot start.</summary>
        private static int Run(string file, string arguments)
        {
            try
            {
                Process process = Start(file, arguments);
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return -1;
            }
        }
    }
}
