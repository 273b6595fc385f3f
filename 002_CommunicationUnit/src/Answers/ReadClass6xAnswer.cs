using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class6x of Meter
    /// </summary>
    public sealed class ReadClass6xAnswer : Answer
    {
        /// <summary>
        /// Five full blocks plus a 7-character last block: 5 * 64 + 7 = 327.
        /// </summary>
        private const int dataLength = 327;

        /// <summary>
        /// LengthOfProviderName
        /// </summary>
        public string providerNameLength;
        /// <summary>
        /// ProviderName
        /// </summary>
        public string providerName;
        /// <summary>
        /// LengthOfGSMNetID
        /// </summary>
        public string gSMNetIDLength;
        /// <summary>
        /// GSMNetID
        /// </summary>
        public string gSMNetID;
        /// <summary>
        /// LengthOfPDP_CONTEXT
        /// </summary>
        public string pdpContextLength;
        /// <summary>
        /// PDP_CONTEXT
        /// </summary>
        public string pdpContext;
        /// <summary>
        /// LengthOfAPNUserName
        /// </summary>
        public string apnUserNameLength;
        /// <summary>
        /// APNUserName
        /// </summary>
        public string apnUserName;
        /// <summary>
        /// LengthOfAPNPassword
        /// </summary>
        public string apnPasswordLength;
        /// <summary>
        /// APNPassword
        /// </summary>
        public string apnPassword;
        /// <summary>
        /// LengthOfDial-inString
        /// </summary>
        public string dialInLength;
        /// <summary>
        /// Dial-inString
        /// </summary>
        public string dialIn;
        /// <summary>
        /// DNS1
        /// </summary>
        public string dNS1;
        /// <summary>
        /// DNS2
        /// </summary>
        public string dNS2;
        /// <summary>
        /// ReservedSpace
        /// </summary>
        public string reservedSpace;

        /// <summary>
        /// The layout is like class 54, but with five full blocks followed by a last block of 7
        /// characters.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){5}\x02\w{4}\((.{7})\)\x03(.|\n)$");
        private string classNum;

        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass6xAnswer(string answer)
        {
            // A non-matching answer gives empty data, which fails the length check below.
            Match match = format.Match(answer);
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(7) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            data += match.Groups[4].Value;
            // The fixed offsets below cover exactly 0..326.
            if (data.Length != dataLength)
                throw new ArgumentException();
            // Each string is preceded by its decimal length field. The length is trimmed first
            // because ToStringWithLength takes it in that form. The pairs are 2+32, 1+9, 3+128,
            // 2+32, 2+32 and 2+32 characters.
            providerNameLength = AnswerFormats.TrimLeadingZeros(data.Substring(0, 2));
            providerName = AnswerFormats.ToStringWithLength(data.Substring(2, 32), providerNameLength);
            gSMNetIDLength = AnswerFormats.TrimLeadingZeros(data.Substring(34, 1));
            gSMNetID = AnswerFormats.ToStringWithLength(data.Substring(35, 9), gSMNetIDLength);
            pdpContextLength = AnswerFormats.TrimLeadingZeros(data.Substring(44, 3));
            pdpContext = AnswerFormats.ToStringWithLength(data.Substring(47, 128), pdpContextLength);
            apnUserNameLength = AnswerFormats.TrimLeadingZeros(data.Substring(175, 2));
            apnUserName = AnswerFormats.ToStringWithLength(data.Substring(177, 32), apnUserNameLength);
            apnPasswordLength = AnswerFormats.TrimLeadingZeros(data.Substring(209, 2));
            apnPassword = AnswerFormats.ToStringWithLength(data.Substring(211, 32), apnPasswordLength);
            dialInLength = AnswerFormats.TrimLeadingZeros(data.Substring(243, 2));
            dialIn = AnswerFormats.ToStringWithLength(data.Substring(245, 32), dialInLength);
            // DNS1 is 15 characters at 277 and DNS2 is 15 at 292. Both are passed through
            // RemoveZerosInIP.
            dNS1 = AnswerFormats.RemoveZerosInIP(data.Substring(277, 15));
            dNS2 = AnswerFormats.RemoveZerosInIP(data.Substring(292, 15));
            // The trailing 20 characters (307..326) are kept in a public field but are not put in
            // the out message.
            reservedSpace = data.Substring(307, 20);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // reservedSpace is left out here, so it never reaches ToOutMessage.
            return new Dictionary<string, string>()
            {
                {"LengthOfProviderName", providerNameLength},
                {"ProviderName", providerName},
                {"LengthOfGSMNetID", gSMNetIDLength},
                {"GSMNetID", gSMNetID},
                {"LengthOfPDP_CONTEXT", pdpContextLength},
                {"PDP_CONTEXT", pdpContext},
                {"LengthOfAPNUserName", apnUserNameLength},
                {"APNUserName", apnUserName},
                {"LengthOfAPNPassword", apnPasswordLength},
                {"APNPassword", apnPassword},
                {"LengthOfDial-inString", dialInLength},
                {"Dial-inString", dialIn},
                {"DNS1", dNS1},
                {"DNS2", dNS2}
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
        /// <summary>
        /// Number of Class
        /// </summary>
        public string ClassNumber
        {
            get { return classNum; }
            set { classNum = value; }
        }
        /// <summary>
        /// This type has no AnswerInfo attribute, so its identity is built from ClassNumber.
        /// ClassNumber must be set before this is called, or the name and number come out empty.
        /// </summary>
        internal override AnswerInfoAttribute GetClassInfo()
        {
            return new AnswerInfoAttribute("W1", string.Format("write-class-{0}", classNum), classNum);
        }
    }
}
