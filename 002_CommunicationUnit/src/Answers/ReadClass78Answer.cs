using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class78 of Meter
    /// </summary>
    [AnswerInfo("W1", "write-class-78", "78")]
    public sealed class ReadClass78Answer : Answer
    {
        /// <summary>
        /// Two full blocks plus a 22-character last block: 64 + 64 + 22 = 150.
        /// </summary>
        private const int dataLength = 150;
        /// <summary>
        /// DelayBetweenConnectionAttempts
        /// </summary>
        public string connectionAttemptsDelay;

        private string reservedData1;
        private string reservedData2;
        private string reservedData3;
        /// <summary>
        /// The frame is the same as class 54's, with a 22-character last block.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){2}\x02\w{4}\((.{22})\)\x03(.|\n)$");
        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass78Answer(string answer)
        {
            // A failed match leaves data empty, and the length check throws.
            Match match = format.Match(answer);
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(22) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            data += match.Groups[4].Value;
            // The offsets below cover exactly 0..149.
            if (data.Length != dataLength)
                throw new ArgumentException();
            // The data is four spans of 40 + 40 + 40 + 30. Only the second span is a reported
            // setting.
            reservedData1 = data.Substring(0, 40);
            // The delay is kept as its raw 40 characters and is not trimmed.
            connectionAttemptsDelay = data.Substring(40, 40);
            reservedData2 = data.Substring(80, 40);
            reservedData3 = data.Substring(120, 30);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // The three reserved spans are parsed but not output.
            return new Dictionary<string, string>()
            {
                {"DelayBetweenConnectionAttempts", connectionAttemptsDelay},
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
