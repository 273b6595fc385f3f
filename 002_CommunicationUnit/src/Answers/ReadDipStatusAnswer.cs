/*
 * Parses an S96(15) reply into a four-digit position and a one-digit status, then reports both as
 * parameters.
 */
using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the DIP-Status
    /// </summary>
    public sealed class ReadDipStatusAnswer : Answer
    {
        /// <summary>
        /// the position
        /// </summary>
        private string position;
        private string status;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadDipStatusAnswer( string answerString )
        {
            // A reply that does not match leaves every group Value empty, so both fields become
            // empty strings rather than throwing.
            Match match = format.Match( answerString );
            position = match.Groups[ 1 ].Value;
            // Group 2 is the fifth character inside the parentheses and accepts only '0' or '1'.
            // For example, "\x02S96(15)(00121)\x03X" gives position "0012" and status "1".
            status = match.Groups[2].Value;
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Position", position),
                AnswerFormats.CreateParamString("Status", status)
                );
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S96(15)(xxxxx)ETX BCC
        /// </summary>
        private static Regex format = new Regex( @"^\x02S96\(15\)\((\d{4})(0|1)\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
