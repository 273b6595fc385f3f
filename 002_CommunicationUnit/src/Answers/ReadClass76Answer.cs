using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class76 of Meter
    /// </summary>
    [AnswerInfo("W1", "write-class-76", "76")]
    public sealed class ReadClass76Answer : Answer
    {
        /// <summary>
        /// Two full blocks plus a 50-character last block: 64 + 64 + 50 = 178.
        /// </summary>
        private const int dataLength = 178;
        /// <summary>
        /// LengthOfTargetHostName
        /// </summary>
        public string hostnameLength;
        /// <summary>
        /// HostName
        /// </summary>
        public string hostname;
        /// <summary>
        /// TargetPort
        /// </summary>
        public string targetPort;
        /// <summary>
        /// LengthOfLoginName
        /// </summary>
        public string loginNameLength;
        /// <summary>
        /// LoginName
        /// </summary>
        public string loginName;
        /// <summary>
        /// LengthOfPassword
        /// </summary>
        public string passwordLength;
        /// <summary>
        /// Password
        /// </summary>
        public string password;

        /// <summary>
        /// Reserved Data
        /// </summary>
        public string reservedData1;
        /// <summary>
        /// Reserved Data
        /// </summary>
        public string reservedData2;
        /// <summary>
        /// Reserved Data
        /// </summary>
        public string reservedData3;
        /// <summary>
        /// Reserved Data
        /// </summary>
        public string reservedData4;
        /// <summary>
        /// Reserved Data
        /// </summary>
        public string reservedData5;

        /// <summary>
        /// The frame is the same as class 54's, with a 50-character last block.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){2}\x02\w{4}\((.{50})\)\x03(.|\n)$");
        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass76Answer(string answer)
        {
            // A failed match leaves data empty, and the length check throws.
            Match match = format.Match(answer);
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(50) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            data += match.Groups[4].Value;
            // The fixed offsets below cover exactly 0..177.
            if (data.Length != dataLength)
                throw new ArgumentException();
            // The layout matches class 70 up to the port. After that it has no login-attempt
            // count, so login fields start at 77 instead of 80.
            hostnameLength = AnswerFormats.TrimLeadingZeros(data.Substring(0, 2));
            hostname = AnswerFormats.ToStringWithLength(data.Substring(2, 64), hostnameLength);
            targetPort = AnswerFormats.TrimLeadingZeros(data.Substring(66, 5));
            // The reserved fields are public but are not placed in the out message.
            reservedData1 = data.Substring(71, 5);
            reservedData2 = data.Substring(76, 1);
            loginNameLength = AnswerFormats.TrimLeadingZeros(data.Substring(77, 2));
            loginName = AnswerFormats.ToStringWithLength(data.Substring(79, 32), loginNameLength);
            passwordLength = AnswerFormats.TrimLeadingZeros(data.Substring(111, 2));
            password = AnswerFormats.ToStringWithLength(data.Substring(113, 32), passwordLength);
            reservedData3 = data.Substring(145, 2);
            reservedData4 = data.Substring(147, 1);
            // The final 30 characters run from 148 to 177.
            reservedData5 = data.Substring(148, 30);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // The output keys match class 70's names, so both classes report the target host and
            // login under the same parameter names.
            return new Dictionary<string, string>()
            {
                {"LengthOfTargetIP/HostName", hostnameLength},
                {"IPAddress/HostName", hostname},
                {"TargetPort", targetPort},
                {"LengthOfIP-TLoginName", loginNameLength},
                {"IP-TLoginName", loginName},
                {"LengthOfIP-TPassword", passwordLength},
                {"IP-TPassword", password}
            };
        }

        /// <summary>
        /// Creates meter's answer
        /// </summary>
        /// <returns>Meter's answer</returns>
        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(true,
                AnswerFormats.CreateParamsString(
                    (from pair in GetProperties() select AnswerFormats.CreateParamString(pair.Key, pair.Value)).ToArray()),
                timestamp1, timestamp2);
        }

        /// <summary>
        /// Regular expression that describes format of answer info block
        /// </summary>
        public static Regex Format { get { return format; } }
    }

}
