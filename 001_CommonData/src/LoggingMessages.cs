/*
 * Lookup containers with no logic: event texts are stored per device type and numeric code, each
 * with string-keyed descriptions; a second code table and a small meter record sit beside them.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonData
{
    public class LoggingMessages
    {

        public Dictionary<eDeviceType, Dictionary<ulong, LogEventText>> LogDefByType = new Dictionary<eDeviceType, Dictionary<ulong, LogEventText>>();
		public Dictionary<ulong, LogEventText> PeerAddress = new Dictionary<ulong, LogEventText>();
    }

    public class LogEventText
    {
        public Dictionary<string, string> Description = new Dictionary<string, string>();
    }

    public class Meter1107
    {
        public int position = 0;
		public bool changed = false;

        public string MeterId = "";
        public string StartBaudrate = "";
        public string MeterAddress = "";

    }


}
