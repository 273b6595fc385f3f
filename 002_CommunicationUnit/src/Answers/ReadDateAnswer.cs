using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the meters ts
    /// </summary>
    public sealed class ReadDateAnswer : Answer
    {
        /// <summary>
        /// the date
        /// </summary>
        private string date;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadDateAnswer( string answerString )
        {
            // The first digit inside the brackets is matched but not captured, so only the last
            // six digits are used.
            Match match = format.Match( answerString );
            // Groups 1 to 3 are joined in the order they arrive, e.g. "(0240115)" gives
            // "24.01.15".
            date = match.Groups[ 1 ].Value + "." + match.Groups[ 2 ].Value + "." + match.Groups[ 3 ].Value;
        }

        /// <summary>
        /// Date
        /// </summary>
        public string Date
        {
            get { return date; }
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Date", date));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX 0.9.2(xmmmjjjj) ETX BCC
        /// </summary>
        private static Regex format = new Regex( @"^\x020\.9\.2\(\d(\d{2})(\d{2})(\d{2})\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
