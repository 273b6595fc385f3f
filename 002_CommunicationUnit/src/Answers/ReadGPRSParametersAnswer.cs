using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the gprs parameter
    /// </summary>
    public sealed class ReadGPRSParametersAnswer : Answer
    {
        /// <summary>
        /// Only the odd-numbered groups are read, because each value group wraps an inner (\d|\.)
        /// group that holds just its last character.
        /// </summary>
        public string localIP;
        private string netMask;
        private string gateway;
        private string DNS1;
        private string DNS2;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadGPRSParametersAnswer( string answerString )
        {
            Match match = format.Match( answerString );
            localIP = match.Groups[ 1 ].Value;
            // Groups 2, 4, 6 and 8 are the inner single-character groups and are skipped.
            netMask = match.Groups[ 3 ].Value;
            gateway = match.Groups[ 5 ].Value;
            DNS1 = match.Groups[ 7 ].Value;
            // An empty bracket pair matches "*", so any of these addresses can come back as "".
            DNS2 = match.Groups[ 9 ].Value;
        }

        /// <summary>
        /// IP address which was sent n the last session.
        /// </summary>
        public string LocalIp
        {
            get { return localIP; }
        }

        /// <summary>
        /// Build the answer-string.
        /// </summary>
        /// <returns>The answer-string.</returns>
        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("LocalIP", localIP),
                AnswerFormats.CreateParamString("NetMask", netMask),
                AnswerFormats.CreateParamString("Gateway", gateway),
                AnswerFormats.CreateParamString("DNS1", DNS1),
                AnswerFormats.CreateParamString("DNS2", DNS2)
                );
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S96(12)(xxx.xxx.xxx.xxx)(xxx.xxx.xxx.xxx)(xxx.xxx.xxx.xxx)(xxx.xxx.xxx.xxx)
        /// (xxx.xxx.xxx.xxx) ETX BCC
        /// </summary>
        private static Regex format = new Regex(
            @"^\x02S96\(12\)\(((\d|\.)*)\)\(((\d|\.)*)\)\(((\d|\.)*)\)\(((\d|\.)*)\)\(((\d|\.)*)\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
