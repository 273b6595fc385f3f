using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the booter version
    /// </summary>
    public sealed class ReadBooterVersionAnswer : Answer
    {
        /// <summary>
        /// the version
        /// </summary>
        private string version;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadBooterVersionAnswer( string answerString )
        {
            Match match = format.Match( answerString );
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
        /// STX S96(14)(xxxxxxxxx)ETX BCC
        /// </summary>
        private static Regex format = new Regex( @"^\x02S96\(14\)\((.*)\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

    }
}
