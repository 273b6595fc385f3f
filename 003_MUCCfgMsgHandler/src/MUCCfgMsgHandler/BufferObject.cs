/*
 * Defines a data carrier that pairs a kind flag with a byte buffer, its length and a delay preset
 * to -1, plus string fields matching the parameters OnPushData receives.
 */
namespace MUCCfgMsgHandler
{
    public enum eObjectType
    {
        DefaultData,
        PushData
    }
    public class BufferObject
    {
        public BufferObject(eObjectType objectType)
        {
            this.objectType = objectType;
        }

        public eObjectType objectType;
        public int len;
        public byte[] DataBuffer;
        public int delay = -1;
            

        public string channelNumber;
        public string sourceID;
        public string status;
        public string blockNumber;
        public string pathToFileToSend;
    }
}
