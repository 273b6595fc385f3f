/*
 * Plain data holders with public fields and no behaviour: one groups a push target's name,
 * account, number, version and device ID, and the other carries a byte array, a length and
 * channel, source, status and block text.
 */
namespace SimSClient
{
    #region Class PushTargetNameListParameter
    public class PushTargetNameListParameter
    {
        public string sTargetName = "";
        public string sAccount = "";
        public string sNumber = "";
        public string sVersion = "";
        public string sDeviceID = "";
    }
    #endregion

    #region Class Pushdata
    /// <summary>
    /// Container fur binare Daten von der Kodierung fur den Client
    /// </summary>
    public class pushdata
    {
        public byte[] MyByteArray = null;
        public int TextLength = 0;
        public string ChannelNumberText = "";
        public string SourceIDText = "";
        public string StatusText = "";
        public string BlockNumberText = "";
    }

    #endregion
}
