using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// represents the meters status word
    /// </summary>
    public sealed class ReadStatusWordAnswer : Answer
    {
        /// <summary>
        /// parameter checksum error message
        /// </summary>
        public const string PARAMETER_CHECKSUM_ERROR_MESSAGE = "Parameter checksum faulty (EEPROM)";
        /// <summary>
        /// parameter checksum error id
        /// </summary>
        public const int PARAMETER_CHECKSUM_ERROR_ID = 4;
        /// <summary>
        /// memory error message
        /// </summary>
        public const string MEMORY_ERROR_MESSAGE = "EEPROM read/write error";
        /// <summary>
        /// memory error id
        /// </summary>
        public const int MEMORY_ERROR_ID = 5;
        /// <summary>
        /// power error message
        /// </summary>
        public const string POWER_ERROR_MESSAGE = "Power error";

        /// <summary>
        /// the power error ID
        /// </summary>
        public const int POWER_ERROR_ID = 8;
        /// <summary>
        /// the parameter reloaded error message
        /// </summary>
        public const string PARAMETER_RELOADED_ERROR_MESSAGE = "Parameter reloaded";
        /// <summary>
        /// the parameter reloaded error ID
        /// </summary>
        public const int PARAMETER_RELOADED_ID = 10;

        /// <summary>
        /// the status word
        /// </summary>
        private string statusWord;
        /// <summary>
        /// error sum
        /// </summary>
        private bool parameterChecksumError;
        /// <summary>
        /// error memory
        /// </summary>
        private bool memoryError;
        /// <summary>
        /// error power
        /// </summary>
        private bool powerError;
        /// <summary>
        /// error parameter
        /// </summary>
        private bool parameterReloaded;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadStatusWordAnswer( string answerString )
        {
            // The regex guarantees exactly 16 digits, so indexes 5 to 11 are in range only on a
            // match. On a non-match statusWord is empty and indexing throws.
            Match match = format.Match( answerString );
            statusWord = match.Groups[ 1 ].Value;
            // Each flag is set when its digit is anything other than '0'.
            parameterChecksumError = !(statusWord[ 11 ] == '0');
            // Reads index 10, the value of PARAMETER_RELOADED_ID, while MEMORY_ERROR_ID is 5.
            memoryError = !(statusWord[ PARAMETER_RELOADED_ID ] == '0');
            powerError = !(statusWord[ 7 ] == '0');
            // Reads index 5, the value of MEMORY_ERROR_ID, while PARAMETER_RELOADED_ID is 10.
            parameterReloaded = !(statusWord[ 5 ] == '0');
        }

        public override string ToOutMessage()
        {
            // Only the raw 16-digit word is sent; the decoded flags are available only through the
            // properties.
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("StatusWord", statusWord));
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S70(xxxxxxxxxxxxxxxx)ETX BCC (16 characters)
        /// </summary>
        private static Regex format = new Regex( @"^\x02S70\((\d{16})\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }
        
        /// <summary>
        /// status
        /// </summary>
        public string Status
        {
            get { return statusWord; }
        }

        /// <summary>
        /// ParameterChecksumError
        /// </summary>
        public bool ParameterChecksumError
        {
            get { return parameterChecksumError; }
        }

        /// <summary>
        /// MemoryError
        /// </summary>
        public bool MemoryError
        {
            get { return memoryError; }
        }

        /// <summary>
        /// PowerError
        /// </summary>
        public bool PowerError
        {
            get { return powerError; }
        }

        /// <summary>
        /// ParameterReloaded
        /// </summary>
        public bool ParameterReloaded
        {
            get { return parameterReloaded; }
        }
    }
}
