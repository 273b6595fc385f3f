using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the meter load profile
    /// </summary>
    [ AnswerInfo( "", "read-meter-load-profile", "" ) ]
    public sealed class ReadMeterLoadProfileAnswer : Answer
    {
        /// <summary>
        /// pattern
        /// </summary>
        private static Regex format = new Regex(
            @"^\x02((.|\r|\n)*)\x03.");

        /// <summary>
        /// data
        /// </summary>
        private string data;

        /// <summary>
        /// Contains the reply without its framing characters, taken by position rather than by
        /// regex.
        /// </summary>
        public string Data
        {
            get { return data; }
        }

       
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadMeterLoadProfileAnswer( string answerString )
        {
            // Remove STX and the ETX and checksum at the end
            data = answerString.Substring( 1 ).Substring(0,answerString.Length-3);
        }

        /// <summary>
        /// A newline is added first so the multi-line profile starts on its own line in the
        /// message.
        /// </summary>
        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Meter load profile", "\n" + data));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }
    }
}
