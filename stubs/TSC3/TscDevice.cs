// Replacement of the outside TSC3 library (not served by any registry), written from its callers
// in MUCCfgMsgHandler. It is not the original wire protocol: it speaks an encoding of its own,
// which a stand-in for the other end (e.g. an IP-T master) must speak as well.
//
// Raw mode (TscDevice(false)): received bytes go to OnRawDataReceive unchanged; the caller
// writes with the inherited xClientTCP methods.
//
// Parser mode (TscDevice() / TscDevice(true)), both directions:
//   frame  = TYPE SP SEQ *(SP NAME "=" VALUE) LF        (ASCII, one line per message)
//   TYPE   = message class name without "TscDeviceMsg_" (LOGINRQU, IptPublicLoginRequest, ...);
//            call payload (SendData / OnData) is TYPE "DATA" with the field "data"
//   SEQ    = decimal 0..255; getNextSeqNo counts 1..255 and wraps, 0 = no sequence number
//   NAME   = the field name of the message class (a PushTarget field is flattened into its
//            five fields targetName, account, number, version, deviceId)
//   VALUE  = number: decimal; byte[]: upper-case hex, two digits a byte;
//            string: UTF-8, every byte outside A-Z a-z 0-9 - . _ ~ written as %XX
//   TargetList (IptPushTargetNamelistResponse) = entries separated by ";", each entry
//            targetName,account,version,number,deviceId,transferStatus, each part a string VALUE
// Frames the device reads, and the event each raises (fields in event order; missing = 0 / ""):
//   LOGINRSP SuccessFlag wdt -> OnLoginRSP; CONNRSP response -> OnCONNRSP;
//   CONNRQU PhoneNumber -> OnCONNRQU; DEVIDRQU, FWVERRQU, PVERRQU, IPSTATRQU, TERMRQU;
//   DATA data -> OnData; IptWtgRequest -> OnWatchdog;
//   IptPublicLoginResponse / IptScrambledLoginResponse response watchdogTime newAddress;
//   IptMaintenanceRequest idleTime newAddress; IptConnectionOpenRequest number;
//   IptConnectionOpenResponse response; IptConnectionCloseRequest;
//   IptConnectionCloseResponse response; IptPushTargetRegisterResponse response channelNumber;
//   IptPushTargetDeregisterResponse response targetName;
//   IptPushTargetNamelistResponse response TargetList -> OnIptPushTargetNameListResponsed;
//   IptPushChannelOpenResponse response targetCount status maxPacketSize maxWindowSize
//   dataSourceId channelNumber; IptPushChannelCloseRequest PushChannelNumber;
//   IptPushChannelCloseResponse response PushChannelNumber;
//   IptPushDataTransferRequest status blockNumber channelNumber dataSourceId ArraySize dataBlock;
//   IptPushDataTransferResponse response status blockNumber channelNumber dataSourceId;
//   IptDeviceIdentifierRequest; IptDeviceFirmwareRequest; IptIPStatisticRequest cmd;
//   IptProtocolVersionRequest; IptProtocolVersionResponse response.
// The watchdog time of the last login response (minutes) is the time startWDT_Timer waits before
// it raises OnWatchdogTimeout once.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TSC3.Device;
using xSocket;

namespace TSC3
{
    public static class TscTypes
    {
        /// <summary>
        /// tsc is the default; SimSClientDevIPT sets ipt.
        /// </summary>
        public enum eGateProtocol { tsc, ipt }
    }

    public class TscLinkState
    {
        public bool connected;
        public bool connect_inProgress;
    }

    public class TscDeviceStatus
    {
        public TscLinkState LL = new TscLinkState();
        public TscLinkState CS = new TscLinkState();
        public TscTypes.eGateProtocol Protocol;
        /// <summary>
        /// The sequence number getNextSeqNo gave last.
        /// </summary>
        public byte IPT_send_sequence_number;
    }

    public class TscDeviceProperties
    {
        public string devicename = "";
        public string devicepwd = "";
    }

    public class TscDevice : xClientTCP
    {
        public new delegate void OnConnectDelegate(TscDevice device, bool success);
        public event OnConnectDelegate OnConnected;
        public new delegate void OnCloseDelegate(TscDevice device);
        public event OnCloseDelegate OnClosed;
        public delegate void OnRawDataReceiveDelegate(TscDevice device, byte[] buff, int count);
        public event OnRawDataReceiveDelegate OnRawDataReceive;
        public delegate void OnDataDelegate(TscDevice device, byte[] buff, int count);
        public event OnDataDelegate OnData;
        public delegate void OnWatchdogTimeoutDelegate(TscDevice device);
        public event OnWatchdogTimeoutDelegate OnWatchdogTimeout;

        public delegate void OnLoginRSPDelegate(TscDevice device, int SuccessFlag, int wdt);
        public event OnLoginRSPDelegate OnLoginRSP;
        public delegate void OnDEVIDRQU_Delegate(TscDevice device);
        public event OnDEVIDRQU_Delegate OnDEVIDRQU;
        public delegate void OnFWVERRQU_Delegate(TscDevice device);
        public event OnFWVERRQU_Delegate OnFWVERRQU;
        public delegate void OnPVERRQU_Delegate(TscDevice device);
        public event OnPVERRQU_Delegate OnPVERRQU;
        public delegate void OnIPSTATRQU_Delegate(TscDevice device);
        public event OnIPSTATRQU_Delegate OnIPSTATRQU;
        public delegate void OnCONNRSP_Delegate(TscDevice device, int response);
        public event OnCONNRSP_Delegate OnCONNRSP;
        public delegate void OnCONNRQU_Delegate(TscDevice device, string PhoneNumber);
        public event OnCONNRQU_Delegate OnCONNRQU;
        public delegate void OnTERMRQU_Delegate(TscDevice device);
        public event OnTERMRQU_Delegate OnTERMRQU;

        public delegate void OnIptPublicLoginResponseDelegate(TscDevice device, int response, int watchdogTime, string newAddress);
        public event OnIptPublicLoginResponseDelegate OnIptPublicLoginResponse;
        public delegate void OnIptScrambledLoginResponseDelegate(TscDevice device, int response, int watchdogTime, string newAddress);
        public event OnIptScrambledLoginResponseDelegate OnIptScrambledLoginResponse;
        public delegate void OnWatchdogDelegate(TscDevice device);
        public event OnWatchdogDelegate OnWatchdog;
        public delegate void OnIptMaintenanceRequestDelegate(TscDevice device, int idleTime, string newAddress, byte seq);
        public event OnIptMaintenanceRequestDelegate OnIptMaintenanceRequest;
        public delegate void OnIptConnectionOpenRequest_Delegate(TscDevice device, string number, byte seq);
        public event OnIptConnectionOpenRequest_Delegate OnIptConnectionOpenRequest;
        public delegate void OnIptConnectionOpenResponse_Delegate(TscDevice device, int response, byte seq);
        public event OnIptConnectionOpenResponse_Delegate OnIptConnectionOpenResponse;
        public delegate void OnIptConnectionCloseRequest_Delegate(TscDevice device, byte seq);
        public event OnIptConnectionCloseRequest_Delegate OnIptConnectionCloseRequest;
        public delegate void OnIptConnectionCloseResponse_Delegate(TscDevice device, int response, byte seq);
        public event OnIptConnectionCloseResponse_Delegate OnIptConnectionCloseResponse;
        public delegate void OnIptPushTargetRegisterResponseDelegate(TscDevice device, int response, long channelNumber, byte Seq);
        public event OnIptPushTargetRegisterResponseDelegate OnIptPushTargetRegisterResponse;
        public delegate void OnIptPushTargetDeregisterResponseDelegate(TscDevice device, int response, string targetName, byte Seq);
        public event OnIptPushTargetDeregisterResponseDelegate OnIptPushTargetDeregisterResponse;
        public delegate void OnIptPushTargetNameListResponseDelegate(TscDevice device, TscDeviceMsg_IptPushTargetNamelistResponse msg, byte seq);
        public event OnIptPushTargetNameListResponseDelegate OnIptPushTargetNameListResponsed;
        public delegate void OnIptPushChannelOpenResponseDelegate(TscDevice device, int response, int targetCount, int status,
            int maxPacketSize, int maxWindowSize, int dataSourceId, long channelNumber, byte Seq);
        public event OnIptPushChannelOpenResponseDelegate OnIptPushChannelOpenResponse;
        public delegate void OnIptPushChannelCloseRequestDelegate(TscDevice device, long PushChannelNumber, byte Seq);
        public event OnIptPushChannelCloseRequestDelegate OnIptPushChannelCloseRequest;
        public delegate void OnIptPushChannelCloseResponseDelegate(TscDevice device, int response, long PushChannelNumber, byte Seq);
        public event OnIptPushChannelCloseResponseDelegate OnIptPushChannelCloseResponse;
        public delegate void OnIptPushDataTransferRequestDelegate(TscDevice device, int status, int blockNumber, long channelNumber,
            int dataSourceId, int ArraySize, byte[] dataBlock, byte Seq);
        public event OnIptPushDataTransferRequestDelegate OnIptPushDataTransferRequest;
        public delegate void OnIptPushDataTransferResponseDelegate(TscDevice device, int response, int status, int blockNumber,
            long channelNumber, int dataSourceId, byte Seq);
        public event OnIptPushDataTransferResponseDelegate OnIptPushDataTransferResponse;
        public delegate void OnIptDeviceIdentifierRequestDelegate(TscDevice device, byte seq);
        public event OnIptDeviceIdentifierRequestDelegate OnIptDeviceIdentifierRequest;
        public delegate void OnIptDeviceFirmwareRequestDelegate(TscDevice device, byte seq);
        public event OnIptDeviceFirmwareRequestDelegate OnIptDeviceFirmwareRequest;
        public delegate void OnIptIPStatisticRequestDelegate(TscDevice device, int cmd, byte seq);
        public event OnIptIPStatisticRequestDelegate OnIptIPStatisticRequest;
        public delegate void OnIptProtocolVersionRequestDelegate(TscDevice device, byte seq);
        public event OnIptProtocolVersionRequestDelegate OnIptProtocolVersionRequest;
        public delegate void OnIptProtocolVersionResponseDelegate(TscDevice device, int response, byte seq);
        public event OnIptProtocolVersionResponseDelegate OnIptProtocolVersionResponse;

        public TscDeviceProperties device_properties = new TscDeviceProperties();
        public TscDeviceStatus device_status = new TscDeviceStatus();

        private readonly bool needs_parser;
        private readonly List<byte> rxLine = new List<byte>();
        private readonly System.Timers.Timer wdtTimer = new System.Timers.Timer();
        private int wdtMinutes;
        private string clientConnectTo = "";

        public TscDevice()
            : this(true)
        {
        }

        public TscDevice(bool needs_parser)
        {
            this.needs_parser = needs_parser;
            wdtTimer.AutoReset = false;
            wdtTimer.Elapsed += delegate { OnWatchdogTimeout?.Invoke(this); };
        }

        public override void OnConnect(bool success)
        {
            rxLine.Clear();
            OnConnected?.Invoke(this, success);
            base.OnConnect(success);
        }

        public override void OnClose()
        {
            wdtTimer.Stop();
            base.OnClose();
            OnClosed?.Invoke(this);
        }

        public override void OnReceive(byte[] buff, int count)
        {
            base.OnReceive(buff, count);
            if (!needs_parser)
            {
                OnRawDataReceive?.Invoke(this, buff, count);
                return;
            }
            for (int i = 0; i < count; i++)
            {
                if (buff[i] != '\n')
                {
                    rxLine.Add(buff[i]);
                    continue;
                }
                string line = Encoding.ASCII.GetString(rxLine.ToArray());
                rxLine.Clear();
                try
                {
                    Dispatch(line);
                }
                catch (Exception e)
                {
                    // A bad frame or a throwing handler must not end the read loop.
                    catchException(e, "TscDevice.Dispatch");
                }
            }
        }

        /// <summary>
        /// Sends a message as one frame.
        /// </summary>
        public void SendMsg(TscDeviceMsg msg)
        {
            StringBuilder sb = new StringBuilder(msg.GetType().Name.Replace("TscDeviceMsg_", ""));
            sb.Append(' ').Append(msg.seq);
            foreach (FieldInfo fi in msg.GetType().GetFields())
            {
                if (fi.DeclaringType != typeof(TscDeviceMsg))
                {
                    AppendField(sb, fi.Name, fi.GetValue(msg));
                }
            }
            WriteFrame(sb);
        }

        public void SendLoginRequestMsg(TscDeviceMsg msg)
        {
            SendMsg(msg);
        }

        /// <summary>
        /// Sends call payload as a DATA frame.
        /// </summary>
        public void SendData(byte[] buff, int len)
        {
            StringBuilder sb = new StringBuilder("DATA 0 data=");
            for (int i = 0; i < len; i++)
            {
                sb.Append(buff[i].ToString("X2"));
            }
            WriteFrame(sb);
        }

        public byte getNextSeqNo()
        {
            lock (device_status)
            {
                device_status.IPT_send_sequence_number = (byte)(device_status.IPT_send_sequence_number % 255 + 1);
                return device_status.IPT_send_sequence_number;
            }
        }

        public void setClientConnectTo(string number)
        {
            clientConnectTo = number;
        }

        public string getClientConnectTo()
        {
            return clientConnectTo;
        }

        /// <summary>
        /// Raises OnWatchdogTimeout once after the watchdog time of the last login response.
        /// </summary>
        public void startWDT_Timer()
        {
            wdtTimer.Stop();
            if (wdtMinutes > 0)
            {
                wdtTimer.Interval = wdtMinutes * 60000.0;
                wdtTimer.Start();
            }
        }

        private void WriteFrame(StringBuilder sb)
        {
            WriteQueued(Encoding.ASCII.GetBytes(sb.Append('\n').ToString()));
        }

        private static void AppendField(StringBuilder sb, string name, object value)
        {
            if (value is PushTarget)
            {
                foreach (FieldInfo fi in typeof(PushTarget).GetFields())
                {
                    AppendField(sb, fi.Name, fi.GetValue(value));
                }
                return;
            }
            sb.Append(' ').Append(name).Append('=');
            if (value is TscValue)
            {
                sb.Append(((TscValue)value).val);
            }
            else if (value is byte[])
            {
                foreach (byte b in (byte[])value)
                {
                    sb.Append(b.ToString("X2"));
                }
            }
            else
            {
                sb.Append(Escape((string)value));
            }
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '.' || b == '_' || b == '~')
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        private void Dispatch(string line)
        {
            string[] parts = line.TrimEnd('\r').Split(' ');
            byte seq = byte.Parse(parts[1]);
            Dictionary<string, string> f = new Dictionary<string, string>();
            for (int i = 2; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                f[parts[i].Substring(0, eq)] = parts[i].Substring(eq + 1);
            }
            Func<string, int> num = name => f.ContainsKey(name) ? int.Parse(f[name]) : 0;
            Func<string, string> str = name => f.ContainsKey(name) ? Uri.UnescapeDataString(f[name]) : "";

            switch (parts[0])
            {
                case "LOGINRSP":
                    wdtMinutes = num("wdt");
                    OnLoginRSP?.Invoke(this, num("SuccessFlag"), wdtMinutes);
                    break;
                case "DEVIDRQU": OnDEVIDRQU?.Invoke(this); break;
                case "FWVERRQU": OnFWVERRQU?.Invoke(this); break;
                case "PVERRQU": OnPVERRQU?.Invoke(this); break;
                case "IPSTATRQU": OnIPSTATRQU?.Invoke(this); break;
                case "TERMRQU": OnTERMRQU?.Invoke(this); break;
                case "CONNRSP": OnCONNRSP?.Invoke(this, num("response")); break;
                case "CONNRQU": OnCONNRQU?.Invoke(this, str("PhoneNumber")); break;
                case "DATA":
                    byte[] data = Hex(f.ContainsKey("data") ? f["data"] : "");
                    OnData?.Invoke(this, data, data.Length);
                    break;
                case "IptPublicLoginResponse":
                    wdtMinutes = num("watchdogTime");
                    OnIptPublicLoginResponse?.Invoke(this, num("response"), wdtMinutes, str("newAddress"));
                    break;
                case "IptScrambledLoginResponse":
                    wdtMinutes = num("watchdogTime");
                    OnIptScrambledLoginResponse?.Invoke(this, num("response"), wdtMinutes, str("newAddress"));
                    break;
                case "IptWtgRequest": OnWatchdog?.Invoke(this); break;
                case "IptMaintenanceRequest": OnIptMaintenanceRequest?.Invoke(this, num("idleTime"), str("newAddress"), seq); break;
                case "IptConnectionOpenRequest": OnIptConnectionOpenRequest?.Invoke(this, str("number"), seq); break;
                case "IptConnectionOpenResponse": OnIptConnectionOpenResponse?.Invoke(this, num("response"), seq); break;
                case "IptConnectionCloseRequest": OnIptConnectionCloseRequest?.Invoke(this, seq); break;
                case "IptConnectionCloseResponse": OnIptConnectionCloseResponse?.Invoke(this, num("response"), seq); break;
                case "IptPushTargetRegisterResponse":
                    OnIptPushTargetRegisterResponse?.Invoke(this, num("response"), num("channelNumber"), seq);
                    break;
                case "IptPushTargetDeregisterResponse":
                    OnIptPushTargetDeregisterResponse?.Invoke(this, num("response"), str("targetName"), seq);
                    break;
                case "IptPushTargetNamelistResponse":
                    TscDeviceMsg_IptPushTargetNamelistResponse list = new TscDeviceMsg_IptPushTargetNamelistResponse(seq);
                    list.response.val = num("response");
                    foreach (string entry in (f.ContainsKey("TargetList") ? f["TargetList"] : "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] p = entry.Split(',');
                        PushTargetNameListEntry e = new PushTargetNameListEntry();
                        e.targetName = Uri.UnescapeDataString(p[0]);
                        e.account = Uri.UnescapeDataString(p[1]);
                        e.version = Uri.UnescapeDataString(p[2]);
                        e.number = Uri.UnescapeDataString(p[3]);
                        e.deviceId = Uri.UnescapeDataString(p[4]);
                        e.transferStatus = Uri.UnescapeDataString(p[5]);
                        list.nameList.TargetList.Add(e);
                    }
                    OnIptPushTargetNameListResponsed?.Invoke(this, list, seq);
                    break;
                case "IptPushChannelOpenResponse":
                    OnIptPushChannelOpenResponse?.Invoke(this, num("response"), num("targetCount"), num("status"), num("maxPacketSize"),
                        num("maxWindowSize"), num("dataSourceId"), num("channelNumber"), seq);
                    break;
                case "IptPushChannelCloseRequest": OnIptPushChannelCloseRequest?.Invoke(this, num("PushChannelNumber"), seq); break;
                case "IptPushChannelCloseResponse":
                    OnIptPushChannelCloseResponse?.Invoke(this, num("response"), num("PushChannelNumber"), seq);
                    break;
                case "IptPushDataTransferRequest":
                    OnIptPushDataTransferRequest?.Invoke(this, num("status"), num("blockNumber"), num("channelNumber"), num("dataSourceId"),
                        num("ArraySize"), Hex(f.ContainsKey("dataBlock") ? f["dataBlock"] : ""), seq);
                    break;
                case "IptPushDataTransferResponse":
                    OnIptPushDataTransferResponse?.Invoke(this, num("response"), num("status"), num("blockNumber"), num("channelNumber"),
                        num("dataSourceId"), seq);
                    break;
                case "IptDeviceIdentifierRequest": OnIptDeviceIdentifierRequest?.Invoke(this, seq); break;
                case "IptDeviceFirmwareRequest": OnIptDeviceFirmwareRequest?.Invoke(this, seq); break;
                case "IptIPStatisticRequest": OnIptIPStatisticRequest?.Invoke(this, num("cmd"), seq); break;
                case "IptProtocolVersionRequest": OnIptProtocolVersionRequest?.Invoke(this, seq); break;
                case "IptProtocolVersionResponse": OnIptProtocolVersionResponse?.Invoke(this, num("response"), seq); break;
            }
        }

        private static byte[] Hex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
