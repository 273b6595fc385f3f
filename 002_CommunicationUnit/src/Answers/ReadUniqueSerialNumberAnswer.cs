using System.Text.RegularExpressions;
using System.Linq;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Answer for unique serialnumber readout
    /// </summary>
    public sealed class ReadUniqueSerialNumberAnswer : Answer
    {
        /// <summary>
        /// yyyymmdd;SERIAL;LOT
        /// </summary>
        private static Regex format =
            new Regex( @"^\x02S96\(20\)\((\d{4})(\d{2})(\d{2});(.{0,12});(.{0,34})\)\x03(.|\n)$" );

        /// <summary>
        /// "Dat;SERIAL;LOT"
        /// </summary>
        private static Regex altFormat =
            new Regex( @"^\x02S96\(20\)\(Dat;(.{0,12});(.{0,34})\)\x03(.|\n)$" );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

        /// <summary>
        /// alt format
        /// </summary>
        public static Regex AltFormat
        {
            get { return altFormat; }
        }

        /// <summary>
        /// year
        /// </summary>
        private string year;

        /// <summary>
        /// month
        /// </summary>
        private string month;

        /// <summary>
        /// day
        /// </summary>
        private string day;

        /// <summary>
        /// serial number
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// lot number
        /// </summary>
        private string lotNumber;

        /// <summary>
        /// Initializes a new instance of the ReadUniqueSerialNumberAnswer class.
        /// </summary>
        /// <param name="answerString">answer data</param>
        public ReadUniqueSerialNumberAnswer( string answerString )
        {
            // Get from format
            Match match = format.Match( answerString );
            // The dated format is tried first; the "Dat" form has no digits where the date sits,
            // so at most one of the two can match.
            if( match.Success )
            {
                year = match.Groups[ 1 ].Value;
                month = match.Groups[ 2 ].Value;
                day = match.Groups[ 3 ].Value;
                serialNumber = match.Groups[ 4 ].Value;
                lotNumber = match.Groups[ 5 ].Value;
                return;
            }

            // Get from altFormat
            match = altFormat.Match( answerString );
            if( match.Success )
            {
                // With no date in the reply, zero placeholders are stored so the output still
                // reads "0000.00.00".
                year = "0000";
                month = "00";
                day = "00";
                serialNumber = match.Groups[ 1 ].Value;
                lotNumber = match.Groups[ 2 ].Value;
                // If neither format matches, every field stays null and the date is output as
                // "..".
                return;
            }
        }

        /// <summary>
        /// Year
        /// </summary>
        public string Year
        {
            get { return year; }
        }

        /// <summary>
        /// Month
        /// </summary>
        public string Month
        {
            get { return month; }
        }

        /// <summary>
        /// Day
        /// </summary>
        public string Day
        {
            get { return day; }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Lot number
        /// </summary>
        public string LotNumber
        {
            get { return lotNumber; }
        }

        /// <summary>
        /// The date is always output as year.month.day, however it was parsed.
        /// </summary>
        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(
                 AnswerFormats.CreateParamString("Date", string.Format("{0}.{1}.{2}", year, month, day )),
                 AnswerFormats.CreateParamString("SerialNumber", serialNumber),
                 AnswerFormats.CreateParamString("LotNumber", lotNumber)
                 );
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }
    }
}
