using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represent the meters time.
    /// </summary>
    public sealed class ReadTimeAnswer : Answer
    {
        /// <summary>
        /// the time
        /// </summary>
        private string time;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadTimeAnswer( string answerString )
        {
            // The leading digit is skipped; e.g. "(0123045)" gives "12:30:45".
            Match match = format.Match( answerString );
            time = match.Groups[ 1 ].Value + ":" + match.Groups[ 2 ].Value + ":" + match.Groups[ 3 ].Value;
        }

        /// <summary>
        /// Time
        /// </summary>
        public string Time
        {
            get { return time; }
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Time", time));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX 0.9.1(xhhmmss) ETX BCC
        /// </summary>
        private static Regex format = new Regex( @"^\x020\.9\.1\(\d(\d{2})(\d{2})(\d{2})\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
