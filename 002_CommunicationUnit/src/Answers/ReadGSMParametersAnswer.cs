using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// This class represents the gsm parameter
    /// </summary>
    public sealed class ReadGSMParametersAnswer : Answer
    {
        /// <summary>
        /// dB
        /// </summary>
        private string dB;
        /// <summary>
        /// NetID
        /// </summary>
        private string netID;
        /// <summary>
        /// Location
        /// </summary>
        private string location;
        /// <summary>
        /// Cell ID
        /// </summary>
        private string cellID;
        /// <summary>
        /// IMEI
        /// </summary>
        private string IMEI;
        /// <summary>
        /// IMSI
        /// </summary>
        private string IMSI;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString"></param>
        public ReadGSMParametersAnswer( string answerString )
        {
            // Group 2 is the optional " na" inside the dB group, so netID is in group 3.
            Match match = format.Match( answerString );
            dB = match.Groups[ 1 ].Value;
            netID = match.Groups[ 3 ].Value;
            // Location is read from group 4 and cell ID from group 5, in their order in the reply.
            location = match.Groups[ 4 ].Value;
            cellID = match.Groups[ 5 ].Value;
            IMEI = match.Groups[ 6 ].Value;
            // IMEI and IMSI each allow 0 to 20 digits, so either can be empty.
            IMSI = match.Groups[ 7 ].Value;
        }

        /// <summary>
        /// dB
        /// </summary>
        public string Db
        {
            get { return dB; }
        }

        /// <summary>
        /// NetID
        /// </summary>
        public string NetID
        {
            get { return netID; }
        }

        /// <summary>
        /// Location
        /// </summary>
        public string Location
        {
            get { return location; }
        }

        /// <summary>
        /// Cell ID
        /// </summary>
        public string CellId
        {
            get { return cellID; }
        }

        /// <summary>
        /// IMEI
        /// </summary>
        public string Imei
        {
            get { return IMEI; }
        }

        /// <summary>
        /// IMSI
        /// </summary>
        public string Imsi
        {
            get { return IMSI; }
        }

        public override string ToOutMessage()
        {
            // The output parameters follow the order of the groups.
            string parameterString = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("dB", dB),
                AnswerFormats.CreateParamString("NetID", netID),
                AnswerFormats.CreateParamString("Location", location),
                AnswerFormats.CreateParamString("CellID", cellID),
                AnswerFormats.CreateParamString("IMEI", IMEI),
                AnswerFormats.CreateParamString("IMSI", IMSI)
                );
            return AnswerFormats.CreateAnswer( true, parameterString, timestamp1, timestamp2 );
        }

        /// <summary>
        /// STX S65((dB)(x...x)(dddd)(dddd)(IMEIn)(IMSIn) ETX BCC
        /// </summary>
        private static Regex format = new Regex(
            @"^\x02S65\((\d{3}|( na))\)\((\d{0,6})\)\((\w{0,4})\)\((\w{0,4})\)\((\d{0,20})\)\((\d{0,20})\)\x03(.|\n)$"
            );

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }
    }
}
