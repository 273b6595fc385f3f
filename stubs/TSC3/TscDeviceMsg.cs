// Replacement of the outside TSC3 library (not served by any registry): the message classes that
// MUCCfgMsgHandler builds and receives, with only the fields it uses. Their wire form is the
// library's own plain encoding, described at the top of TscDevice.cs.
using System.Collections.Generic;

namespace TSC3.Device
{
    /// <summary>
    /// A numeric message field; the messages expose it as msg.field.val.
    /// </summary>
    public struct TscValue
    {
        public int val;
    }

    /// <summary>
    /// The identifying fields of a push target (push channel target, name-list filter).
    /// </summary>
    public class PushTarget
    {
        public string targetName = "";
        public string account = "";
        public string number = "";
        public string version = "";
        public string deviceId = "";
    }

    /// <summary>
    /// One entry of a push target name list response.
    /// </summary>
    public class PushTargetNameListEntry : PushTarget
    {
        public string transferStatus = "";
    }

    public class PushTargetNameList
    {
        public List<PushTargetNameListEntry> TargetList = new List<PushTargetNameListEntry>();
    }

    /// <summary>
    /// Base of all messages: the wire type is the class name without "TscDeviceMsg_", and the
    /// public fields of the class are the fields of the frame.
    /// </summary>
    public abstract class TscDeviceMsg
    {
        public byte seq;

        protected TscDeviceMsg(byte seq)
        {
            this.seq = seq;
        }
    }

    public class TscDeviceMsg_LOGINRQU : TscDeviceMsg
    {
        public string User = "";
        public string Password = "";
        public TscDeviceMsg_LOGINRQU() : base(0) { }
    }

    public class TscDeviceMsg_LOGINRQU_CPS : TscDeviceMsg
    {
        public string User = "";
        public string Password = "";
        public TscDeviceMsg_LOGINRQU_CPS() : base(0) { }
    }

    public class TscDeviceMsg_LOGOUTRQU : TscDeviceMsg
    {
        public TscDeviceMsg_LOGOUTRQU() : base(0) { }
    }

    public class TscDeviceMsg_CONNRQU : TscDeviceMsg
    {
        public string PhoneNumber = "";
        public string ClientsServerID = "";
        public TscDeviceMsg_CONNRQU() : base(0) { }
    }

    public class TscDeviceMsg_CONNRSP : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_CONNRSP() : base(0) { }
    }

    public class TscDeviceMsg_TERMRQU : TscDeviceMsg
    {
        public TscDeviceMsg_TERMRQU() : base(0) { }
    }

    public class TscDeviceMsg_TERMRSP : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_TERMRSP() : base(0) { }
    }

    public class TscDeviceMsg_WDT : TscDeviceMsg
    {
        public TscDeviceMsg_WDT() : base(0) { }
    }

    public class TscDeviceMsg_DEVIDRSP : TscDeviceMsg
    {
        public string DeviceID = "";
        public TscDeviceMsg_DEVIDRSP() : base(0) { }
    }

    public class TscDeviceMsg_FWVERRSP : TscDeviceMsg
    {
        public string version = "";
        public TscDeviceMsg_FWVERRSP() : base(0) { }
    }

    public class TscDeviceMsg_PVERRSP : TscDeviceMsg
    {
        public TscValue version;
        public TscDeviceMsg_PVERRSP() : base(0) { }
    }

    public class TscDeviceMsg_IPSTATRSP : TscDeviceMsg
    {
        public TscValue IP_RX_LB;
        public TscValue IP_RX_HB;
        public TscValue IP_TX_LB;
        public TscValue IP_TX_HB;
        public TscDeviceMsg_IPSTATRSP() : base(0) { }
    }

    public class TscDeviceMsg_IptPublicLoginRequest : TscDeviceMsg
    {
        public string User = "";
        public string Password = "";
        public TscDeviceMsg_IptPublicLoginRequest() : base(0) { }
    }

    public class TscDeviceMsg_IptScrambledLoginRequest : TscDeviceMsg
    {
        public string User = "";
        public string Password = "";
        public TscDeviceMsg_IptScrambledLoginRequest() : base(0) { }
    }

    public class TscDeviceMsg_IptWtgRequest : TscDeviceMsg
    {
        public TscDeviceMsg_IptWtgRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptWtgResponse : TscDeviceMsg
    {
        public TscDeviceMsg_IptWtgResponse() : base(0) { }
    }

    public class TscDeviceMsg_IptMaintenanceResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_IptMaintenanceResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptConnectionOpenRequest : TscDeviceMsg
    {
        public string number = "";
        public TscDeviceMsg_IptConnectionOpenRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptConnectionOpenResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_IptConnectionOpenResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptConnectionCloseRequest : TscDeviceMsg
    {
        public TscDeviceMsg_IptConnectionCloseRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptConnectionCloseResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_IptConnectionCloseResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushTargetRegisterRequest : TscDeviceMsg
    {
        public string targetName = "";
        public TscValue maxPacketSize;
        public TscValue maxWindowSize;
        public TscDeviceMsg_IptPushTargetRegisterRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushTargetDeregisterRequest : TscDeviceMsg
    {
        public string targetName = "";
        public TscDeviceMsg_IptPushTargetDeregisterRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushTargetNamelistRequest : TscDeviceMsg
    {
        public PushTarget pushTargetNameListFilter = new PushTarget();
        public TscDeviceMsg_IptPushTargetNamelistRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushTargetNamelistResponse : TscDeviceMsg
    {
        public TscValue response;
        public PushTargetNameList nameList = new PushTargetNameList();
        public TscDeviceMsg_IptPushTargetNamelistResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushChannelOpenRequest : TscDeviceMsg
    {
        public TscValue ackTimeout;
        public PushTarget target = new PushTarget();
        public TscDeviceMsg_IptPushChannelOpenRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushChannelCloseRequest : TscDeviceMsg
    {
        public TscValue PushChannelNumber;
        public TscDeviceMsg_IptPushChannelCloseRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushChannelCloseResponse : TscDeviceMsg
    {
        public TscValue PushChannelNumber;
        public TscValue response;
        public TscDeviceMsg_IptPushChannelCloseResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushDataTransferRequest : TscDeviceMsg
    {
        public TscValue status;
        public TscValue blockNumber;
        public TscValue channelNumber;
        public TscValue dataSourceId;
        public TscValue ArraySize;
        public byte[] dataBlock = new byte[0];
        public TscDeviceMsg_IptPushDataTransferRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptPushDataTransferResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscValue status;
        public TscValue blockNumber;
        public TscValue channelNumber;
        public TscValue dataSourceId;
        public TscDeviceMsg_IptPushDataTransferResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptDeviceIdentifierResponse : TscDeviceMsg
    {
        public string deviceID = "";
        public TscDeviceMsg_IptDeviceIdentifierResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptDeviceFirmwareResponse : TscDeviceMsg
    {
        public string version = "";
        public TscDeviceMsg_IptDeviceFirmwareResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptIPStatisticResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscValue IP_RX;
        public TscValue IP_TX;
        public TscDeviceMsg_IptIPStatisticResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptUnknownCommandResponse : TscDeviceMsg
    {
        public TscValue unknownRequestCommand;
        public TscDeviceMsg_IptUnknownCommandResponse(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptProtocolVersionRequest : TscDeviceMsg
    {
        public TscDeviceMsg_IptProtocolVersionRequest(byte seq) : base(seq) { }
    }

    public class TscDeviceMsg_IptProtocolVersionResponse : TscDeviceMsg
    {
        public TscValue response;
        public TscDeviceMsg_IptProtocolVersionResponse(byte seq) : base(seq) { }
    }
}

namespace TSC3.File
{
    /// <summary>
    /// MUCCfgMsgHandler only names this namespace in a using line; a namespace needs a type to exist.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace EBC
{
    /// <summary>
    /// MUCCfgMsgHandler only names this namespace in a using line; a namespace needs a type to exist.
    /// </summary>
    internal static class NamespaceMarker { }
}
