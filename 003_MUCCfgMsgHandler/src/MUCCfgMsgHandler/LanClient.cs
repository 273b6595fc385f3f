/*
 * Extends TscDevice with the TcpClient and SslStream used for SSL links and the flag that chooses
 * that path; Ssl_recBuff is static, so every instance reads into one 3072-byte array.
 */
using TSC3;
using System.Net.Sockets;
using System.Net.Security;

namespace MUCCfgMsgHandler
{
    public class LanClient : TscDevice
    {
        public TcpClient SSLclient = null;
        public SslStream sslStream = null;
        public static byte[] Ssl_recBuff = new byte[3072];
        private bool useSSL = false;
        public LanClient(bool needs_parser)
            : base(needs_parser)
        {
        }

        public bool IsSSL
        {
            set
            {
                useSSL = value;
            }
            get
            {
                return useSSL;
            }
        }
    }
}
