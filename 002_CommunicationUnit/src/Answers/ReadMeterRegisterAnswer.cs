/*
 * Strips the framing from a meter register readout and returns the remaining text as a single
 * parameter.
 */
using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the meter register
    /// </summary>
    [ AnswerInfo( "", "read-meter-register", "" ) ]
    public sealed class ReadMeterRegisterAnswer : Answer
    {
        /// <summary>
        /// pattern
        /// </summary>
        private static Regex format = new Regex(
            @"\x02((.|\r|\n)*)!\r\n\x03(.|\n)$");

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
        public ReadMeterRegisterAnswer( string answerString )
        {
            // Drops the leading STX and the last five characters, which the pattern expects to be
            // '!', CR, LF, ETX and the check character. For "\x02AB!\r\n\x03X" (length 8),
            // Substring(1) gives seven characters, and the first 8 - 6 = 2 of them are "AB".
            // Inputs shorter than six characters make Substring throw.
            data = answerString.Substring( 1 ).Substring(0,answerString.Length-6 );
        }
        
        public override string ToOutMessage()
        {
            // The leading newline puts the register text on its own line in the output.
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Meter register", "\n" + data));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

      
    }
}
