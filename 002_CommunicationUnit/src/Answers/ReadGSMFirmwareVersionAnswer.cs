using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the gsm firmware version
    /// </summary>
    public sealed class ReadGSMFirmwareVersionAnswer : Answer
    {
        /// <summary>
        /// the version
        /// </summary>
        private string version;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadGSMFirmwareVersionAnswer( string answerString )
        {
            Match match = format.Match( answerString );
            // Holds the whole bracket content without checking; a reply that does not match gives
            // "".
            version = match.Groups[ 1 ].Value;
        }

        /// <summary>
        /// Version
        /// </summary>
        public string Version
        {
            get { return version; }
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Version", version));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S64(xxxxxxxxx)ETX BCC
        /// </summary>
        private static Regex format = new Regex( @"^\x02S64\((.*)\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
