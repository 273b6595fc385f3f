/*
 * Extracts everything between the STX and the final ETX of a reply and returns it as one
 * parameter.
 */
using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the  register
    /// </summary>
    public sealed class ReadRegisterAnswer : Answer
    {
        /// <summary>
        /// pattern
        /// </summary>
        private static Regex format = new Regex(
            @"^\x02((.|\r|\n)*)\x03(.|\n)$");

        /// <summary>
        /// data
        /// </summary>
        private string data;

        public string Data
        {
            get { return data; }
        }

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadRegisterAnswer( string answerString )
        {
            Match match = format.Match( answerString );
            // Group 1 is greedy and also accepts CR and LF, so for "\x02A\r\nB\x03Z" data is
            // "A\r\nB". A reply that does not match gives an empty string instead of an exception.
            data = match.Groups[1].Value;
        }

        public override string ToOutMessage()
        {
            // The value is prefixed with a newline so the register text starts on a new line of
            // the output.
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Register", "\n" + data));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }
    }
}
