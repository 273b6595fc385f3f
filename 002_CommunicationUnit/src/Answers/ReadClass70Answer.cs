/*
 * Parses a meter's class 70 answer into named string fields and renders the non-reserved ones back
 * out as a parameter message. The answer is a fixed-layout text record split across three framed
 * blocks. The constructor matches the answer against Format, joins the block payloads into one
 * 181-character string and cuts every field out at a fixed offset; length-prefixed text is decoded
 * together with its length slot. GetProperties exposes eight fields by their protocol names, and
 * ToOutMessage builds the outgoing answer from that dictionary and the inherited timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class70 of Meter
    /// </summary>
    [AnswerInfo("W1", "write-class-70", "70")]
    public sealed class ReadClass70Answer : Answer
    {
        /// <summary>
        /// Total payload characters: two 64-character blocks plus one 53-character block, 64 + 64 +
        /// 53 = 181; every offset in the constructor must add up to this.
        /// </summary>
        private const int dataLength = 181;

        /// <summary>
        /// LengthOfTargetIP/HostName
        /// </summary>
        public string targetHostnameLength;
        /// <summary>
        /// IPAddress/HostName
        /// </summary>
        public string targetHostname;
        /// <summary>
        /// TargetPort
        /// </summary>
        public string targetPort;
        /// <summary>
        /// NumberOfLoginAttempts
        /// </summary>
        public string loginAttemptsNumber;
        /// <summary>
        /// LengthOfIP-TLoginName
        /// </summary>
        public string loginNameLength;
        /// <summary>
        /// IP-TLoginName
        /// </summary>
        public string loginName;
        /// <summary>
        /// LengthOfIP-TPassword
        /// </summary>
        public string passwordLength;
        /// <summary>
        /// IP-TPassword
        /// </summary>
        public string password;


        /// <summary>
        /// Reserved slots are kept only so the offset table covers all 181 characters;
        /// GetProperties never reports them.
        /// </summary>
        private string reservedData1;
        private string reservedData2;
        private string reservedData3;
        private string reservedData4;
        private string reservedData5;
        private string reservedData6;
        private string reservedData7;
        private string reservedData8;
        private string reservedData9;
        private string reservedData10;
        private string reservedData11;
        private string reservedData12;
        private string reservedData13;
        private string reservedData14;
        /// <summary>
        /// Matches the whole answer: two blocks, each made of control character 0x02, four word
        /// characters, a 64-character payload in parentheses, 0x04 and one further character, then
        /// a final block with a 53-character payload closed by 0x03 and one further character.
        /// Since '.' excludes a newline without RegexOptions.Singleline, a newline inside a payload
        /// makes the match fail.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){2}\x02\w{4}\((.{53})\)\x03(.|\n)$");
        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass70Answer(string answer)
        {
            // A failed match is not checked here; its groups are empty, so data stays empty and
            // the length check below throws.
            Match match = format.Match(answer);
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(53) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            data += match.Groups[4].Value;
            // Guards every Substring below: any answer that does not yield exactly 181 characters,
            // a non-matching one included, ends in ArgumentException.
            if (data.Length != dataLength)
                throw new ArgumentException();
            targetHostnameLength = AnswerFormats.TrimLeadingZeros(data.Substring(0, 2));
            // Fields are cut from the joined string, so a slot may cross a block border: the
            // hostname slot covers offsets 2 to 65, ending two characters into the second block.
            targetHostname = AnswerFormats.ToStringWithLength(data.Substring(2, 64), targetHostnameLength);
            targetPort = AnswerFormats.TrimLeadingZeros(data.Substring(66, 5));
            reservedData1 = data.Substring(71, 5);
            loginAttemptsNumber = AnswerFormats.TrimLeadingZeros(data.Substring(76, 2));
            reservedData2 = data.Substring(78, 2);
            loginNameLength = AnswerFormats.TrimLeadingZeros(data.Substring(80, 2));
            loginName = AnswerFormats.ToStringWithLength(data.Substring(82, 32), loginNameLength);
            passwordLength = AnswerFormats.TrimLeadingZeros(data.Substring(114, 2));
            password = AnswerFormats.ToStringWithLength(data.Substring(116, 32), passwordLength);
            // Offsets 148 to 180 are all reserved; the last slot, one character at 180, ends
            // exactly at dataLength.
            reservedData3 = data.Substring(148, 2);
            reservedData4 = data.Substring(150, 1);
            reservedData5 = data.Substring(151, 1);
            reservedData6 = data.Substring(152, 3);
            reservedData7 = data.Substring(155, 2);
            reservedData8 = data.Substring(157, 1);
            reservedData9 = data.Substring(158, 1);
            reservedData10 = data.Substring(159, 3);
            reservedData11 = data.Substring(162, 12);
            reservedData12 = data.Substring(174, 3);
            reservedData13 = data.Substring(177, 3);
            reservedData14 = data.Substring(180, 1);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // Reserved fields are left out, so the outgoing message carries eight parameters.
            return new Dictionary<string, string>()
            {
                {"LengthOfTargetIP/HostName", targetHostnameLength},
                {"IPAddress/HostName", targetHostname},
                {"TargetPort", targetPort},
                {"NumberOfLoginAttempts", loginAttemptsNumber},
                {"LengthOfIP-TLoginName", loginNameLength},
                {"IP-TLoginName", loginName},
                {"LengthOfIP-TPassword", passwordLength},
                {"IP-TPassword", password},
            };
        }

        /// <summary>
        /// Creates meter's answer
        /// </summary>
        /// <returns>Meter's answer</returns>
        public override string ToOutMessage()
        {
            return
                AnswerFormats.CreateAnswer(true,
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
