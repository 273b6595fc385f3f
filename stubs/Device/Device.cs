// Stand-in for the CU device, which cannot be had here: a plain stand-in, not a rebuild. It lets the
// CU program's drivers and Communicator run against 127.0.0.1 or a pseudo-terminal. It answers
// IEC 62056-21 mode C as Communicator drives it: the request "/?address!" with an identification
// line, the option select (ACK 0 Z Y CR LF) with the P0 password request (or, for Y = 0, the data
// readout), P1 with ACK for its own password and NAK otherwise, R reads from its table with
// "STX id(value) ETX BCC" (configuration classes in blocks of 64 characters, ended by EOT until the
// last, the next one sent on ACK) or "STX (ERROR01) ETX BCC" for an identifier it does not hold,
// W writes by storing the value and E commands with ACK, and B0 by ending the session. The
// parameter transfer "W1 P01()(password)", which Communicator sends on its own without sign-on, is
// taken outside a session too: ACK for its own password in the last brackets, NAK otherwise. Every
// frame's BCC is checked (NAK when wrong). The table starts from device.txt; writes change it in
// memory. The meters behind the CU are answered from the same table by their address.
// On a tty it can also stand for the modem in front of the device: it echoes AT commands, answers
// OK, a dial (ATD...) with "CONNECT 9600" or the result its Modem setting names, and "+++" with OK.
// Start: mono Device.exe <port | tty path> [Password=00000000] [Address=12345678] [Data=device.txt]
//        [Modem=CONNECT | "NO CARRIER" | BUSY | "NO ANSWER" | ERROR] [DialDelay=2000]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Device
{
    /// <summary>
    /// Starts the stand-in on a TCP port of 127.0.0.1 or on a tty.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: Device.exe <port | tty path> [Password=..] [Address=..] [Data=..] [Modem=..] [DialDelay=ms]");
                return 1;
            }

            Dictionary<string, string> settings = args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
            Func<string, string, string> setting = (key, fallback) => settings.ContainsKey(key) ? settings[key] : fallback;

            var table = new Table(setting("Data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")));
            Func<Stream, Session> newSession = stream => new Session(table, stream,
                setting("Password", "00000000"), setting("Address", "12345678"),
                setting("Modem", null), int.Parse(setting("DialDelay", "2000")));

            int port;
            if (int.TryParse(args[0], out port))
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Console.WriteLine("Device stand-in on 127.0.0.1:{0}", port);
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        {
                            newSession(client.GetStream()).Serve();
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            Console.WriteLine("Device stand-in on {0}{1}", args[0], settings.ContainsKey("Modem") ? " behind a modem" : "");
            while (true)
            {
                // The tty is opened again if it goes away (socat restarted).
                try
                {
                    using (var tty = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                    {
                        newSession(tty).Serve();
                    }
                }
                catch (IOException e)
                {
                    Console.WriteLine("{0}: {1}", args[0], e.Message);
                }

                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// The device's values: the CU's own under the address "", each meter's under its address. An
    /// entry is the text the device sends between STX and ETX, e.g. "0.9.2(0240315)".
    /// </summary>
    internal class Table
    {
        /// <summary>
        /// Configuration class identifiers as the commands send them: C5400000000 or C70.0.0.0.
        /// </summary>
        public static readonly Regex ClassIdentifier = new Regex(@"^C(\d\d)[0.]*$");

        private readonly Dictionary<string, List<string>> sections = new Dictionary<string, List<string>>();

        public Table(string fileName)
        {
            List<string> entries = sections[""] = new List<string>();
            foreach (string line in File.ReadAllLines(fileName).Select(l => l.Trim()))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("["))
                {
                    entries = sections[line.Trim('[', ']')] = new List<string>();
                }
                else if (line.StartsWith("(") && entries.Count > 0)
                {
                    entries[entries.Count - 1] += "\r\n" + line;
                }
                else
                {
                    entries.Add(line);
                }
            }
        }

        /// <summary>
        /// Gets the section of a meter address, "" for the CU's own address or none, null if unknown.
        /// </summary>
        public string Section(string address, string ownAddress)
        {
            if (address.Length == 0 || address == ownAddress)
            {
                return "";
            }

            return sections.ContainsKey(address) ? address : null;
        }

        /// <summary>
        /// Gets the entries of a section that start with the given text.
        /// </summary>
        public List<string> Find(string section, string start)
        {
            lock (this)
            {
                return sections[section].Where(entry => entry.StartsWith(start, StringComparison.Ordinal)).ToList();
            }
        }

        /// <summary>
        /// Stores an entry in place of the one that starts with the given text, or adds it.
        /// </summary>
        public void Store(string section, string start, string entry)
        {
            lock (this)
            {
                List<string> entries = sections[section];
                int index = entries.FindIndex(e => e.StartsWith(start, StringComparison.Ordinal));
                if (index < 0)
                {
                    entries.Add(entry);
                }
                else
                {
                    entries[index] = entry;
                }
            }
        }
    }

    /// <summary>
    /// One link to the CU (a TCP connection or the tty): takes the bytes the CU sends, answers each
    /// message, and keeps the state of the IEC session and of the modem.
    /// </summary>
    internal class Session
    {
        private const char SOH = '\u0001', STX = '\u0002', ETX = '\u0003', EOT = '\u0004', ACK = '\u0006', NAK = '\u0015';

        private enum State
        {
            Idle,
            Identified,
            PasswordRequested,
            Authorized
        }

        private static readonly Regex Group = new Regex(@"\(([^()]*)\)");

        private readonly Table table;
        private readonly Stream stream;
        private readonly string password;
        private readonly string address;

        /// <summary>
        /// The modem's answer to a dial (CONNECT, NO CARRIER, ...), null when there is no modem.
        /// </summary>
        private readonly string dialResult;
        private readonly int dialDelay;

        /// <summary>
        /// True while the modem is in data mode, so the bytes go to the device.
        /// </summary>
        private bool online;
        private State state = State.Idle;
        private string section;
        private readonly Queue<string> blocks = new Queue<string>();
        private readonly StringBuilder buffer = new StringBuilder();

        public Session(Table table, Stream stream, string password, string address, string dialResult, int dialDelay)
        {
            this.table = table;
            this.stream = stream;
            this.password = password;
            this.address = address;
            this.dialResult = dialResult;
            this.dialDelay = dialDelay;
        }

        /// <summary>
        /// Answers what the CU sends until the link closes.
        /// </summary>
        public void Serve()
        {
            var bytes = new byte[1024];
            int count;
            try
            {
                while ((count = stream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    buffer.Append(Encoding.ASCII.GetString(bytes, 0, count));
                    while (buffer.Length > 0 && Step(buffer.ToString()))
                    {
                    }
                }
            }
            catch (IOException)
            {
                // The CU closed the connection.
            }
        }

        /// <summary>
        /// Takes one message from the start of the received text and answers it. Returns false
        /// while the text holds only the start of a message.
        /// </summary>
        private bool Step(string text)
        {
            bool atCommand = text.StartsWith("AT", StringComparison.OrdinalIgnoreCase);
            if (dialResult != null && (!online || atCommand))
            {
                // Command mode. An AT line while online means the CU dropped the line (DTR) and
                // starts again, which the modem cannot see on a pty.
                if (!atCommand)
                {
                    return Skip(text, "AT");
                }

                int end = text.IndexOfAny(new[] { '\r', '\n' });
                return end >= 0 && Modem(Take(end + 1).Substring(0, end));
            }

            if (dialResult != null && text[0] == '+')
            {
                if (!text.StartsWith("+++"))
                {
                    return Skip(text, "+++");
                }

                Take(3);
                online = false;
                Send("\r\nOK\r\n");
                return true;
            }

            switch (text[0])
            {
                case '/':
                    int exclamation = text.IndexOf('!');
                    if (!text.StartsWith("/?"))
                    {
                        return Skip(text, "/?");
                    }

                    return exclamation >= 0 && Request(Take(exclamation + 1).Substring(2, exclamation - 2));

                case ACK:
                    // A lone ACK asks for the next block, ACK with data and CR LF is the option select.
                    if (text.Length == 1 ? state != State.Identified : text[1] == SOH || text[1] == '/' || text[1] == ACK)
                    {
                        Take(1);
                        if (blocks.Count > 0)
                        {
                            Send(blocks.Dequeue());
                        }

                        return true;
                    }

                    int lineEnd = text.IndexOf('\n');
                    return lineEnd >= 0 && OptionSelect(Take(lineEnd + 1).Substring(1).Trim());

                case SOH:
                    int etx = text.IndexOf(ETX);
                    if (etx < 0 || text.Length < etx + 2)
                    {
                        return false;
                    }

                    string frame = Take(etx + 2).Substring(1);
                    Log("<-", SOH + frame);
                    if (Bcc(frame.Substring(0, frame.Length - 1)) != frame[frame.Length - 1])
                    {
                        Send(NAK.ToString());
                        return true;
                    }

                    Command(frame.Substring(0, frame.Length - 1));
                    return true;

                default:
                    // CR LF after a message, a trailing 0x00 and other bytes outside a message.
                    Take(1);
                    return true;
            }
        }

        /// <summary>
        /// Answers an AT command line as a modem with echo on.
        /// </summary>
        private bool Modem(string line)
        {
            Log("<-", line);
            online = false;
            state = State.Idle;
            if (!line.StartsWith("ATD", StringComparison.OrdinalIgnoreCase))
            {
                Send(line + "\r\r\nOK\r\n");
                return true;
            }

            Send(line + "\r");
            Thread.Sleep(dialDelay);
            online = dialResult == "CONNECT";
            Send("\r\n" + (online ? "CONNECT 9600" : dialResult) + "\r\n");
            return true;
        }

        /// <summary>
        /// Answers "/?address!" with the identification line, for the CU's own address (or none)
        /// and for the meters in the table; another address gets no answer.
        /// </summary>
        private bool Request(string requestAddress)
        {
            Log("<-", "/?" + requestAddress + "!");
            blocks.Clear();
            section = table.Section(requestAddress, address);
            state = section == null ? State.Idle : State.Identified;
            if (section != null)
            {
                Send(("/DEV5" + (section.Length == 0 ? "CUStandIn" : "MeterStandIn")).PadRight(20) + "\r\n");
            }

            return true;
        }

        /// <summary>
        /// Answers the option select: "0Z0" with the data readout, any other with the P0 request.
        /// </summary>
        private bool OptionSelect(string option)
        {
            Log("<-", ACK + option);
            if (state != State.Identified)
            {
                return true;
            }

            if (option.EndsWith("0"))
            {
                state = State.Idle;
                IEnumerable<string> registers = table.Find(section, "")
                    .Where(entry => !entry.StartsWith("P.") && !Table.ClassIdentifier.IsMatch(entry.Split('(')[0]));
                Send(Frame(string.Join("", registers.Select(entry => entry + "\r\n")) + "!\r\n", ETX));
                return true;
            }

            state = State.PasswordRequested;
            string request = "P0" + STX + "(00000000)" + ETX;
            Send(SOH + request + Bcc(request));
            return true;
        }

        /// <summary>
        /// Answers a frame "command [STX data] ETX" whose BCC was right.
        /// </summary>
        private void Command(string frame)
        {
            string command = frame.Substring(0, frame.IndexOfAny(new[] { STX, ETX }));
            int stx = frame.IndexOf(STX);
            string data = stx < 0 ? "" : frame.Substring(stx + 1, frame.Length - stx - 2);
            string identifier = data.Split('(')[0];
            List<string> values = Group.Matches(data).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            blocks.Clear();

            if (command.StartsWith("B"))
            {
                state = State.Idle;
            }
            else if (command.StartsWith("P") && (state == State.PasswordRequested || state == State.Authorized))
            {
                bool accepted = values.Count > 0 && values[0] == password;
                state = accepted ? State.Authorized : State.PasswordRequested;
                Send((accepted ? ACK : NAK).ToString());
            }
            else if (state != State.Authorized && command.StartsWith("W") && identifier == "P01")
            {
                // The parameter transfer is sent on its own, outside a session, with the password
                // in its last brackets.
                Send((values.Count > 0 && values[values.Count - 1] == password ? ACK : NAK).ToString());
            }
            else if (state != State.Authorized)
            {
                Send(NAK.ToString());
            }
            else if (command.StartsWith("R"))
            {
                Read(identifier, values.Count > 0 ? values[0] : "");
            }
            else if (command.StartsWith("W"))
            {
                Write(identifier, values);
                Send(ACK.ToString());
            }
            else
            {
                // E commands (execute) are taken as done.
                Send((command.StartsWith("E") ? ACK : NAK).ToString());
            }
        }

        /// <summary>
        /// Answers a read. An argument is a sub-code (S96(14) is read as the entry "S96(14)(...)"),
        /// or a range "from;to" of the entries' first brackets (P.01(from;to)).
        /// </summary>
        private void Read(string identifier, string argument)
        {
            Match classMatch = Table.ClassIdentifier.Match(identifier);
            if (classMatch.Success)
            {
                string entry = table.Find(section, "C" + classMatch.Groups[1].Value + "(").FirstOrDefault();
                if (entry != null)
                {
                    string record = Group.Match(entry).Groups[1].Value;
                    for (int offset = 0; offset < record.Length; offset += 64)
                    {
                        bool last = offset + 64 >= record.Length;
                        blocks.Enqueue(Frame(offset.ToString("X4") + "(" + record.Substring(offset, last ? record.Length - offset : 64) + ")", last ? ETX : EOT));
                    }

                    Send(blocks.Dequeue());
                    return;
                }
            }

            List<string> entries;
            if (argument.Contains(";"))
            {
                string[] range = argument.Split(';');
                entries = table.Find(section, identifier + "(").Where(entry =>
                {
                    string start = Group.Match(entry).Groups[1].Value;
                    return string.CompareOrdinal(start, range[0]) >= 0 && (range[1].Length == 0 || string.CompareOrdinal(start, range[1]) <= 0);
                }).ToList();
            }
            else
            {
                entries = table.Find(section, identifier + "(" + (argument.Length > 0 ? argument + ")(" : "")).Take(1).ToList();
            }

            Send(Frame(entries.Count > 0 ? string.Join("\r\n", entries) : "(ERROR01)", ETX));
        }

        /// <summary>
        /// Stores a write. The last brackets of a write with more than one are the password and are
        /// not stored; a write with no value (parameter transfer P01()) changes nothing.
        /// </summary>
        private void Write(string identifier, List<string> values)
        {
            if (values.Count > 1)
            {
                values.RemoveAt(values.Count - 1);
            }

            if (values.All(value => value.Length == 0))
            {
                return;
            }

            Match classMatch = Table.ClassIdentifier.Match(identifier);
            if (classMatch.Success)
            {
                identifier = "C" + classMatch.Groups[1].Value;
            }

            string start = identifier + "(" + (values.Count > 1 ? values[0] + ")(" : "");
            table.Store(section, start, identifier + string.Join("", values.Select(value => "(" + value + ")")));
        }

        /// <summary>
        /// Frames a reply: STX, the text, ETX or EOT, and the BCC.
        /// </summary>
        private static string Frame(string text, char end)
        {
            return STX + text + end + Bcc(text + end);
        }

        /// <summary>
        /// XOR of all characters (from after SOH or STX through ETX).
        /// </summary>
        private static char Bcc(string text)
        {
            return (char)text.Aggregate(0, (bcc, c) => bcc ^ c);
        }

        /// <summary>
        /// Drops the first character, unless the text is still the start of the given message.
        /// </summary>
        private bool Skip(string text, string message)
        {
            if (message.StartsWith(text, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            Take(1);
            return true;
        }

        private string Take(int length)
        {
            string taken = buffer.ToString(0, length);
            buffer.Remove(0, length);
            return taken;
        }

        private void Send(string text)
        {
            Log("->", text);
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static void Log(string direction, string text)
        {
            Console.WriteLine("{0} {1}", direction, Regex.Replace(text, @"[\x00-\x1f]", c => string.Format("<{0:X2}>", (int)c.Value[0])));
        }
    }
}
