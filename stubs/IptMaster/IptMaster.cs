// Stand-in for the IP-T master, the server that IP-T devices (and older TSC devices) log in to and
// that relays their calls to other devices. It is not the real master: it speaks the line encoding
// of the TSC3 replacement (stubs/TSC3/TscDevice.cs) on 127.0.0.1 and does only this:
//   login    IptPublicLoginRequest / IptScrambledLoginRequest (IP-T) or LOGINRQU / LOGINRQU_CPS
//            (TSC) with User and Password, which must equal the settings User and Password.
//            IP-T gets the response type of its request with response=1 watchdogTime=<minutes>,
//            or response=0 (refused); TSC gets LOGINRSP SuccessFlag=0 wdt=<minutes>, or
//            SuccessFlag=1 (refused).
//   watchdog IptWtgRequest is answered with IptWtgResponse; the keep-alives IptWtgResponse and
//            WDT need no answer.
//   call     IptConnectionOpenRequest number / CONNRQU PhoneNumber connects, when logged in, to
//            the device that the setting Number.<number> names (host:port): response 1, 2 (busy)
//            when the number is unknown, no device is there or a call is up, 0 when not logged in.
//            DATA frames go to the device as bytes, the device's bytes come back as DATA frames.
//            IptConnectionCloseRequest / TERMRQU end the call (response 1); when the device hangs
//            up, the master sends IptConnectionCloseRequest / TERMRQU.
// Settings: appSettings of IptMaster.exe.config (Port, User, Password, WatchdogMinutes,
// Number.<n>), each overridden by an argument Key=Value; a bare number is the port, 0 a free one.
//   mono IptMaster.exe [Port=26862] [User=gate] [Password=secret] [Number.1001=127.0.0.1:8000]
// It prints "listening on 127.0.0.1:<port>", each frame it receives (<-) and sends (->), and
// "connection closed" when a device connection ends.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IptMaster
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                settings[key] = ConfigurationManager.AppSettings[key];
            }
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0)
                    settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
                else
                    settings["Port"] = arg;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(settings["Port"]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                Session session = new Session(listener.AcceptTcpClient(), settings);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One device connection: its login and its call.
    /// </summary>
    internal class Session
    {
        private readonly TcpClient client;
        private readonly Dictionary<string, string> settings;
        private bool ipt;
        private bool loggedIn;
        private TcpClient call;
        private int seq;

        public Session(TcpClient client, Dictionary<string, string> settings)
        {
            this.client = client;
            this.settings = settings;
        }

        public void Run()
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("<- " + line);
                    Handle(line.Split(' '));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("session ended: " + e.Message);
            }
            Hangup(call);
            client.Close();
            Console.WriteLine("connection closed");
        }

        private void Handle(string[] frame)
        {
            Dictionary<string, string> f = new Dictionary<string, string>();
            for (int i = 2; i < frame.Length; i++)
            {
                int eq = frame[i].IndexOf('=');
                f[frame[i].Substring(0, eq)] = Uri.UnescapeDataString(frame[i].Substring(eq + 1));
            }
            string wdt = settings["WatchdogMinutes"];
            switch (frame[0])
            {
                case "IptPublicLoginRequest":
                case "IptScrambledLoginRequest":
                    ipt = true;
                    loggedIn = f["User"] == settings["User"] && f["Password"] == settings["Password"];
                    Send(frame[0].Replace("Request", "Response") + " " + frame[1] + " response=" + (loggedIn ? 1 : 0) + " watchdogTime=" + wdt);
                    break;
                case "LOGINRQU":
                case "LOGINRQU_CPS":
                    loggedIn = f["User"] == settings["User"] && f["Password"] == settings["Password"];
                    Send("LOGINRSP 0 SuccessFlag=" + (loggedIn ? 0 : 1) + " wdt=" + wdt);
                    break;
                case "IptWtgRequest":
                    Send("IptWtgResponse " + frame[1]);
                    break;
                case "IptConnectionOpenRequest":
                    Dial(f["number"], "IptConnectionOpenResponse " + frame[1]);
                    break;
                case "CONNRQU":
                    Dial(f["PhoneNumber"], "CONNRSP 0");
                    break;
                case "DATA":
                    byte[] data = new byte[f["data"].Length / 2];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Convert.ToByte(f["data"].Substring(2 * i, 2), 16);
                    }
                    TcpClient device = call;
                    try
                    {
                        if (device != null)
                            device.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                    }
                    break;
                case "IptConnectionCloseRequest":
                    Hangup(call);
                    Send("IptConnectionCloseResponse " + frame[1] + " response=1");
                    break;
                case "TERMRQU":
                    Hangup(call);
                    Send("TERMRSP 0 response=1");
                    break;
            }
        }

        /// <summary>
        /// Connects the call to the device of the number, answers with the response and relays
        /// the device's bytes until it hangs up.
        /// </summary>
        private void Dial(string number, string response)
        {
            string target;
            TcpClient device = null;
            int result = 1;
            if (!loggedIn)
                result = 0;
            else if (call != null || !settings.TryGetValue("Number." + number, out target))
                result = 2;
            else
            {
                try
                {
                    string[] hostPort = target.Split(':');
                    device = new TcpClient(hostPort[0], int.Parse(hostPort[1]));
                    call = device;
                }
                catch (SocketException)
                {
                    result = 2;
                }
            }
            Send(response + " response=" + result);
            if (result == 1)
                new Thread(() => Relay(device)) { IsBackground = true }.Start();
        }

        private void Relay(TcpClient device)
        {
            byte[] buff = new byte[4096];
            try
            {
                int count;
                while ((count = device.GetStream().Read(buff, 0, buff.Length)) > 0)
                {
                    Send("DATA 0 data=" + BitConverter.ToString(buff, 0, count).Replace("-", ""));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            if (Hangup(device))
                Send(ipt ? "IptConnectionCloseRequest " + (seq = seq % 255 + 1) : "TERMRQU 0");
        }

        /// <summary>
        /// Ends the call when it is still the given one; true when it was.
        /// </summary>
        private bool Hangup(TcpClient device)
        {
            lock (this)
            {
                if (device == null || call != device)
                    return false;
                call = null;
            }
            device.Close();
            return true;
        }

        private void Send(string line)
        {
            lock (client)
            {
                Console.WriteLine("-> " + line);
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                try
                {
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }
        }
    }
}
