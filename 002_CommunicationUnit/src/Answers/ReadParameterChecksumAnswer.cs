using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// this class represents the answer for reading the parameter checksum
    /// </summary>
    public sealed class ReadParameterChecksumAnswer : Answer
    {
        /// <summary>
        /// the checksum
        /// </summary>
        private string checksum;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadParameterChecksumAnswer( string answerString )
        {
            // The checksum is four word characters, with no check that they are hex digits.
            Match match = format.Match( answerString );
            checksum = match.Groups[ 1 ].Value;
        }

        /// <summary>
        /// If the reply does not match, an empty checksum is reported.
        /// </summary>
        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Checksum", checksum));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S61(xxxx)ETX BCC 
        /// </summary>
        private static Regex format = new Regex( @"^\x02S61\((\w{4})\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }
        
    }
}
