using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class54 of Meter
    /// </summary>
    [AnswerInfo("W1", "write-class-54", "54")]
    public sealed class ReadClass54Answer : Answer
    {
        /// <summary>
        /// Three blocks are joined: 64 + 64 + 60 = 188 characters. This must stay in step with the
        /// block sizes in the regex.
        /// </summary>
        private const int dataLength = 188;

        /// <summary>
        /// SwitchingTime00
        /// </summary>
        public string switchingTime00;
        /// <summary>
        /// SwitchingTime01
        /// </summary>
        public string switchingTime01;
        /// <summary>
        /// SwitchingTime02
        /// </summary>
        public string switchingTime02;
        /// <summary>
        /// SwitchingTime03
        /// </summary>
        public string switchingTime03;
        /// <summary>
        /// SwitchingTime04
        /// </summary>
        public string switchingTime04;
        /// <summary>
        /// SwitchingTime05
        /// </summary>
        public string switchingTime05;
        /// <summary>
        /// SwitchingTime06
        /// </summary>
        public string switchingTime06;
        /// <summary>
        /// SwitchingTime07
        /// </summary>
        public string switchingTime07;
        /// <summary>
        /// SwitchingTime08
        /// </summary>
        public string switchingTime08;
        /// <summary>
        /// SwitchingTime09
        /// </summary>
        public string switchingTime09;
        /// <summary>
        /// SwitchingTime10
        /// </summary>
        public string switchingTime10;
        /// <summary>
        /// SwitchingTime11
        /// </summary>
        public string switchingTime11;
        /// <summary>
        /// SwitchingTime12
        /// </summary>
        public string switchingTime12;
        /// <summary>
        /// SwitchingTime13
        /// </summary>
        public string switchingTime13;
        /// <summary>
        /// SwitchingTime14
        /// </summary>
        public string switchingTime14;
        /// <summary>
        /// SwitchingTime15
        /// </summary>
        public string switchingTime15;
        /// <summary>
        /// SwitchingTime16
        /// </summary>
        public string switchingTime16;
        /// <summary>
        /// SwitchingTime17
        /// </summary>
        public string switchingTime17;
        /// <summary>
        /// SwitchingTime18
        /// </summary>
        public string switchingTime18;
        /// <summary>
        /// SwitchingTime19
        /// </summary>
        public string switchingTime19;
        /// <summary>
        /// TimeToAnswerCalls
        /// </summary>
        public string timeToAnswerCalls;

        private string reservedData;
        /// <summary>
        /// The answer is two full blocks and one last block. Each block is STX, four word
        /// characters, then the data in parentheses. Full blocks end with EOT and one more
        /// character; the last block ends with ETX and one more character. The data uses '.', so it
        /// can never hold a newline. The trailing '(.|\n)' lets the character after EOT or ETX be a
        /// newline.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){2}\x02\w{4}\((.{60})\)\x03(.|\n)$");
        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass54Answer(string answer)
        {
            // If the answer does not match, every group is empty and data stays at length 0. The
            // length check below then throws, so there is no separate Success test.
            Match match = format.Match(answer);
            // The repeated group 2 keeps one capture per full block, in order. Concatenating them
            // restores the offsets the parsing relies on.
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(60) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            // The last block's data is a separate group, so it is appended after the full blocks.
            data += match.Groups[4].Value;
            // This also rejects a match whose blocks sum to the wrong length. Every Substring
            // below relies on exactly 188 characters.
            if (data.Length != dataLength)
                throw new ArgumentException();
            // There are twenty 8-character switching times at offsets 0..152, in steps of 8. For
            // example, switchingTime19 = 19 * 8 = 152. They are stored raw, without trimming.
            switchingTime00 = data.Substring(0, 8);
            switchingTime01 = data.Substring(8, 8);
            switchingTime02 = data.Substring(16, 8);
            switchingTime03 = data.Substring(24, 8);
            switchingTime04 = data.Substring(32, 8);
            switchingTime05 = data.Substring(40, 8);
            switchingTime06 = data.Substring(48, 8);
            switchingTime07 = data.Substring(56, 8);
            switchingTime08 = data.Substring(64, 8);
            switchingTime09 = data.Substring(72, 8);
            switchingTime10 = data.Substring(80, 8);
            switchingTime11 = data.Substring(88, 8);
            switchingTime12 = data.Substring(96, 8);
            switchingTime13 = data.Substring(104, 8);
            switchingTime14 = data.Substring(112, 8);
            switchingTime15 = data.Substring(120, 8);
            switchingTime16 = data.Substring(128, 8);
            switchingTime17 = data.Substring(136, 8);
            switchingTime18 = data.Substring(144, 8);
            switchingTime19 = data.Substring(152, 8);
            // The field after the last switching time starts at 20 * 8 = 160.
            timeToAnswerCalls = data.Substring(160, 8);
            // The last 20 characters (168..187) are kept but not reported by GetProperties.
            reservedData = data.Substring(168, 20);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // The keys are the names written to the out message, and their order is the output
            // order.
            return new Dictionary<string, string>()
            {
                {"SwitchingTime00", switchingTime00},
                {"SwitchingTime01", switchingTime01},
                {"SwitchingTime02", switchingTime02},
                {"SwitchingTime03", switchingTime03},
                {"SwitchingTime04", switchingTime04},
                {"SwitchingTime05", switchingTime05},
                {"SwitchingTime06", switchingTime06},
                {"SwitchingTime07", switchingTime07},
                {"SwitchingTime08", switchingTime08},
                {"SwitchingTime09", switchingTime09},
                {"SwitchingTime10", switchingTime10},
                {"SwitchingTime11", switchingTime11},
                {"SwitchingTime12", switchingTime12},
                {"SwitchingTime13", switchingTime13},
                {"SwitchingTime14", switchingTime14},
                {"SwitchingTime15", switchingTime15},
                {"SwitchingTime16", switchingTime16},
                {"SwitchingTime17", switchingTime17},
                {"SwitchingTime18", switchingTime18},
                {"SwitchingTime19", switchingTime19},
                {"TimeToAnswerCalls", timeToAnswerCalls}
            };
        }

        /// <summary>
        /// Creates meter's answer
        /// </summary>
        /// <returns>Meter's answer</returns>
        public override string ToOutMessage()
        {
            // The reply is a success answer that holds every property as a parameter and carries
            // the timestamps inherited from Answer.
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
