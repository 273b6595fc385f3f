using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// this class represents the firmware version
    /// </summary>
    public sealed class ReadFirmwareVersionAnswer : Answer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadFirmwareVersionAnswer( string answerString )
        {
            // The greedy group takes everything up to the last ")" before ETX, so the version may
            // itself contain brackets.
            Match match = format.Match( answerString );
            // If the reply does not match, the group value is empty and Version becomes "".
            Version = match.Groups[ 1 ].Value;
        }

        /// <summary>
        /// The version
        /// </summary>
        public string Version
        {
            get;
            private set;
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Version", Version));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S63(V)ETX BCC where V = Komponentenversion
        /// </summary>
        private static Regex format = new Regex( @"^\x02S63\((.*)\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }
        
    }
}
