/*
 * Decodes a four-block reply into 27 fixed-width text fields and passes them on as named output
 * parameters. The constructor matches the whole reply against Format. It joins the three
 * 64-character payloads and the 16-character tail into one 208-character string. It then cuts each
 * field out of that string by offset, trimming leading zeros from some fields and passing address
 * fields through AnswerFormats.RemoveZerosInIP. GetProperties maps output names to those values,
 * and ToOutMessage builds the answer text from that map.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Answer to W1, write-class-82
    /// </summary>
    [ AnswerInfo( "W1", "write-class-82", "82" ) ]
    public sealed class ReadClass82Answer : Answer
    {
        /// <summary>
        /// DataLength is 64*3 + 16 = 208
        /// </summary>
        private const int dataLength = 208;

        /// <summary>
        /// pattern is: <STX>...(64
        /// 'characters')<ETX>1
        /// character
        /// </summary>
        private static readonly Regex format =
            new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){3}\x02\w{4}\((.{16})\)\x03(.|\n)$");

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

        /// <summary>
        /// Decoded values are kept as strings. The constructor sets each one once from a fixed
        /// slice of the payload, and the single-character flags are stored as received.
        /// </summary>
        public string GPRSFunctionIsActive;
        public string serverPort1;
        public string serverPort2;
        public string checkSourceIp;
        public string checkSourcePort;
        public string sourceIp1;
        public string sourcePort1;
        public string sourceIp2;
        public string sourcePort2;
        public string sourceIp3;
        public string sourcePort3;
        public string sourceIp4;
        public string sourcePort4;
        public string sourceIp5;
        public string sourcePort5;
        public string connectionTestActivated;
        public string intervalForPingTest;
        public string pingIp1;
        public string pingIp2;
        public string pingIp3;
        public string pingIp4;
        public string pingIp5;
        public string connectionTimeout;
        public string numberOfAttempts;
        public string serverTimeout;
        public string waitTimeAfterFailedLogins;
        public string pingPort;
        
        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="answer"></param>
        public ReadClass82Answer( string answer )
        {
            // Initialize Answer object
            Match match = format.Match( answer );

            // HINT for this regex: all three "captures" are within the
            // groups 2 and 4, so we'll have to go through them
            string data = "";
            // Group 2 sits inside the repeated block, so its Value alone would hold only the last
            // 64-character chunk; its Captures hold all three in reply order. On a failed match
            // there are no captures and group 4 is empty, so data stays empty and the length check
            // throws ArgumentException.
            foreach( Capture capture in match.Groups[2].Captures )
            {
                data += capture.Value;
            }
            // The tail is appended last, so offsets 192 to 207 come from the fourth block.
            data += match.Groups[4].Value;

            // Check length of data
            if( data.Length != dataLength )
                throw new ArgumentException();

            // Offsets are consecutive, with each field starting where the previous one ends:
            // serverPort2 starts at 6 = 1 + 5, and pingPort starts at 203 and ends at 208, using
            // the payload exactly. Changing one width means shifting every later offset.
            GPRSFunctionIsActive = data.Substring( 0, 1 );
            serverPort1 = AnswerFormats.TrimLeadingZeros( data.Substring( 1, 5 ) );
            serverPort2 = AnswerFormats.TrimLeadingZeros( data.Substring( 6, 5 ) );
            // checkSourceIp and checkSourcePort are one character each, at offsets 11 and 12.
            checkSourceIp = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 11, 1 ) );
            checkSourcePort = AnswerFormats.TrimLeadingZeros( data.Substring( 12, 1 ) );
            // Five address/port pairs follow at 20 characters per pair: addresses start at 13, 33,
            // 53, 73 and 93, and each port follows its 15-character address.
            sourceIp1 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 13, 15 ) );
            sourcePort1 = AnswerFormats.TrimLeadingZeros( data.Substring( 28, 5 ) );
            sourceIp2 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 33, 15 ) );
            sourcePort2 = AnswerFormats.TrimLeadingZeros( data.Substring( 48, 5 ) );
            sourceIp3 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 53, 15 ) );
            sourcePort3 = AnswerFormats.TrimLeadingZeros( data.Substring( 68, 5 ) );
            sourceIp4 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 73, 15 ) );
            sourcePort4 = AnswerFormats.TrimLeadingZeros( data.Substring( 88, 5 ) );
            sourceIp5 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 93, 15 ) );
            sourcePort5 = AnswerFormats.TrimLeadingZeros( data.Substring( 108, 5 ) );
            // Ping settings start at 113: a one-character flag, a four-character interval, then
            // five 15-character addresses from 118 to 192.
            connectionTestActivated = data.Substring( 113, 1 );
            intervalForPingTest = AnswerFormats.TrimLeadingZeros( data.Substring( 114, 4 ) );
            pingIp1 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 118, 15 ) );
            pingIp2 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 133, 15 ) );
            pingIp3 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 148, 15 ) );
            pingIp4 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 163, 15 ) );
            pingIp5 = 
                AnswerFormats.RemoveZerosInIP( data.Substring( 178, 15 ) );
            // The timing block runs from 193: three-character timeouts, a one-character attempt
            // count kept untrimmed, and the five-character ping port.
            connectionTimeout = 
                AnswerFormats.TrimLeadingZeros( data.Substring( 193, 3 ) );
            numberOfAttempts = data.Substring( 196, 1 );
            serverTimeout = 
                AnswerFormats.TrimLeadingZeros( data.Substring( 197, 3 ) );
            waitTimeAfterFailedLogins = 
                AnswerFormats.TrimLeadingZeros( data.Substring( 200, 3 ) );
            pingPort = 
                AnswerFormats.TrimLeadingZeros( data.Substring( 203, 5 ) );
        }

        /// <summary>
        /// Keys are output names and differ from the field names. The collection initializer calls
        /// Add, so a repeated key would throw ArgumentException.
        /// </summary>
        public override Dictionary<string,string> GetProperties()
        {
            return new Dictionary<string, string>
                {
                    {"GPRSFunctionIsActive", GPRSFunctionIsActive},
                    {"ServerPort1", serverPort1},
                    {"ServerPort2", serverPort2},
                    {"CheckSourceIPOfTheCommunication", checkSourceIp},
                    {"CheckSourcePortOfTheCommunication", checkSourcePort},
                    {"SourceIP1ForPermittedAccess", sourceIp1},
                    {"SourcePort1ForPermittedAccess", sourcePort1},
                    {"SourceIP2ForPermittedAccess", sourceIp2},
                    {"SourcePort2ForPermittedAccess", sourcePort2},
                    {"SourceIP3ForPermittedAccess", sourceIp3},
                    {"SourcePort3ForPermittedAccess", sourcePort3},
                    {"SourceIP4ForPermittedAccess", sourceIp4},
                    {"SourcePort4ForPermittedAccess", sourcePort4},
                    {"SourceIP5ForPermittedAccess", sourceIp5},
                    {"SourcePort5ForPermittedAccess", sourcePort5},
                    {"ConnectionTesViaPingActivated", connectionTestActivated},
                    {"TimeIntervalForPingTest", intervalForPingTest},
                    {"IPAddress1ForPingTest", pingIp1},
                    {"IPAddress2ForPingTest", pingIp2},
                    { "IPAddress3ForPingTest", pingIp3 },
                    { "IPAddress4ForPingTest", pingIp4 },
                    { "IPAddress5ForPingTest", pingIp5 },
                    { "ConnectionTimeoutForAFailedGPRSLoginAttempt", connectionTimeout },
                    { "NumberOfDialingAttemptsToGPRSServiceBeforeModuleReset", numberOfAttempts },
                    { "ServerTimeoutUntilDisconnect", serverTimeout },
                    { "WaitingTimeAfterXFailedGPRSLoginAttempts", waitTimeAfterFailedLogins },
                    { "PingPort", pingPort }
                };
        }

        public override string ToOutMessage()
        {
            // Each map entry becomes one parameter string through CreateParamString, and the
            // joined list is wrapped by CreateAnswer together with timestamp1 and timestamp2.
            return AnswerFormats.CreateAnswer( true,
                AnswerFormats.CreateParamsString( GetProperties().Select(
    pair => AnswerFormats.CreateParamString(pair.Key, pair.Value)
).ToArray() ), timestamp1, timestamp2 );
        }
    }
}
