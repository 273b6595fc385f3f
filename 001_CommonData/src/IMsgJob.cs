/*
 * Defines one message job: an id, SML request and response bytes, and XML request and response
 * documents, where the reply can be set afterwards.
 */
using System.Xml;
using System.Collections;

namespace CommonData
{
    public interface IMsgJob
    {
        string getId();
        byte[] getSMLReqData(out ArrayList byteStream);
        byte[] getSMLRespData(out ArrayList byteStream);
        
        int getXSMLReqMsgCount();
        int getXSMLRspMsgCount();
        XmlDocument getXSmlReqDoc(); // 取得請求報文
        XmlDocument getXSmlResDoc(); // 取得回覆報文
        void setXSmlResDoc(XmlDocument doc); // 設定回覆報文
    }
}
