/*
 * Parses a meter's class 79 answer, a fixed-layout text record split across two framed blocks,
 * into named string fields, and renders all of them back out as a parameter message. The
 * constructor matches the answer against Format, joins the two payloads into one 124-character
 * string and cuts each field at a fixed offset. Numeric slots pass through
 * AnswerFormats.TrimLeadingZeros, most single-character flags are kept as they are, and
 * length-prefixed text is decoded with its length slot. GetProperties names all 28 fields, and
 * ToOutMessage turns that dictionary and the inherited timestamps into the outgoing answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Implements writeing Class79 of Meter
    /// </summary>
    [AnswerInfo("W1", "write-class-79", "79")]
    public sealed class ReadClass79Answer : Answer
    {
        /// <summary>
        /// One 64-character block plus one 60-character block: 64 + 60 = 124, which the last slot
        /// in the constructor, one character at offset 123, ends exactly on.
        /// </summary>
        private const int dataLength = 124;
        /// <summary>
        /// LengthOfStringPowerSupplyCompanyIdentification
        /// </summary>
        public string powerSupplyCompanyIdentificationLength;
        /// <summary>
        /// PowerSupplyCompanyIdentification
        /// </summary>
        public string powerSupplyCompanyIdentification;
        /// <summary>
        /// LengthOfStringDeviceAddress
        /// </summary>
        public string deviceAddressLength;
        /// <summary>
        /// DeviceAddress
        /// </summary>
        public string deviceAddress;
        /// <summary>
        /// LengthOfStringSetPassword
        /// </summary>
        public string setPasswordLength;
        /// <summary>
        /// SetPassword
        /// </summary>
        public string setPassword;
        /// <summary>
        /// ControlCentrePasswordActivity
        /// </summary>
        public string controlCentrePasswordActivity;
        /// <summary>
        /// LengthOfStringControlCentrePassword
        /// </summary>
        public string controlCentrePasswordLength;
        /// <summary>
        /// ControlCentrePassword
        /// </summary>
        public string controlCentrePassword;
        /// <summary>
        /// LengthOfStringCommunicationID
        /// </summary>
        public string communicationIdLength;
        /// <summary>
        /// CommunicationID
        /// </summary>
        public string communicationId;
        /// <summary>
        /// DataFormatToMeterInterface
        /// </summary>
        public string dataFormatToMeterInterface;
        /// <summary>
        /// ModeCMonitoring
        /// </summary>
        public string modeCMonitoring;
        /// <summary>
        /// TransferTimeout
        /// </summary>
        public string transferTimeout;
        /// <summary>
        /// CallAnsweringDelay
        /// </summary>
        public string callAnsweringDelay;
        /// <summary>
        /// StartBaudRate
        /// </summary>
        public string startBaudRate;
        /// <summary>
        /// BearerService
        /// </summary>
        public string bearerService;
        /// <summary>
        /// DataSaving/Compression
        /// </summary>
        public string dataSavingOrCompression;
        /// <summary>
        /// CountryCode
        /// </summary>
        public string countryCode;
        /// <summary>
        /// Enable/DisableDailyWatchdog
        /// </summary>
        public string dailyWatchdog;
        /// <summary>
        /// TimeForDailyWatchdog
        /// </summary>
        public string timeForDailyWatchdog;
        /// <summary>
        /// IntervalForWatchdog
        /// </summary>
        public string intervalForWatchdog;
        /// <summary>
        /// DataFormatToControlCentre
        /// </summary>
        public string dataFormatToControlCentre;
        /// <summary>
        /// LengthOfStringPIN
        /// </summary>
        public string PINLength;
        /// <summary>
        /// PIN
        /// </summary>
        public string PIN;
        /// <summary>
        /// OperatorSetMode
        /// </summary>
        public string operatorSetMode;
        /// <summary>
        /// OperatorDelaySet
        /// </summary>
        public string operatorDelaySet;
        /// <summary>
        /// CyclicalQueryOfTheCallForwarding
        /// </summary>
        public string cyclicalQueryOfCallForwarding;

        /// <summary>
        /// Same frame as the other class answers but with {1}: one 64-character block ending in
        /// 0x04 and a final 60-character block ending in 0x03, each followed by one more character
        /// of any kind, so group 2 has a single capture.
        /// </summary>
        private static readonly Regex format = new Regex(@"^(\x02\w{4}\((.{64})\)\x04(.|\n)){1}\x02\w{4}\((.{60})\)\x03(.|\n)$");
        /// <summary>
        /// Constructor that parse answer
        /// </summary>
        /// <param name="answer">Meter's answer</param>
        public ReadClass79Answer(string answer)
        {
            // No success check: on a failed match both groups are empty, data stays empty and the
            // length test throws ArgumentException.
            Match match = format.Match(answer);
            string data = "";
            //match.Groups[2].Captures - all OCTET-STRING(64) of answer
            //match.Groups[4].Value - data of OCTET-STRING(60) of answer
            foreach (Capture capture in match.Groups[2].Captures)
                data += capture.Value;
            data += match.Groups[4].Value;
            // Keeps the fixed Substring calls below from running past the end of data.
            if (data.Length != dataLength)
                throw new ArgumentException();
            // Each text field is a two-character length slot followed by a 16-character value
            // slot, e.g. length at 0-1 and value at 2-17, then length at 18-19 and value at 20-35;
            // the length text is trimmed first and handed to ToStringWithLength with its value
            // slot.
            powerSupplyCompanyIdentificationLength = AnswerFormats.TrimLeadingZeros(data.Substring(0, 2));
            powerSupplyCompanyIdentification = AnswerFormats.ToStringWithLength(data.Substring(2, 16), powerSupplyCompanyIdentificationLength);
            deviceAddressLength = AnswerFormats.TrimLeadingZeros(data.Substring(18, 2));
            deviceAddress = AnswerFormats.ToStringWithLength(data.Substring(20, 16), deviceAddressLength);
            setPasswordLength = AnswerFormats.TrimLeadingZeros(data.Substring(36, 2));
            setPassword = AnswerFormats.ToStringWithLength(data.Substring(38, 16), setPasswordLength);
            // Single-character flag slots such as this one are stored without trimming.
            controlCentrePasswordActivity = data.Substring(54, 1);
            controlCentrePasswordLength = AnswerFormats.TrimLeadingZeros(data.Substring(55, 2));
            // This slot, offsets 57 to 72, runs from the first block, which ends at 63, into the
            // second; this works only because the payloads were joined before cutting.
            controlCentrePassword = AnswerFormats.ToStringWithLength(data.Substring(57, 16), controlCentrePasswordLength);
            communicationIdLength = AnswerFormats.TrimLeadingZeros(data.Substring(73, 2));
            communicationId = AnswerFormats.ToStringWithLength(data.Substring(75, 16), communicationIdLength);
            dataFormatToMeterInterface = data.Substring(91, 1);
            modeCMonitoring = data.Substring(92, 1);
            // From here the layout is short numeric and flag slots of one, two or four characters
            // packed back to back, offsets 93 through 109.
            transferTimeout = AnswerFormats.TrimLeadingZeros(data.Substring(93, 2));
            callAnsweringDelay = AnswerFormats.TrimLeadingZeros(data.Substring(95, 2));
            startBaudRate = AnswerFormats.TrimLeadingZeros(data.Substring(97, 1));
            bearerService = AnswerFormats.TrimLeadingZeros(data.Substring(98, 2));
            dataSavingOrCompression = data.Substring(100, 1);
            countryCode = AnswerFormats.TrimLeadingZeros(data.Substring(101, 2));
            dailyWatchdog = data.Substring(103, 1);
            timeForDailyWatchdog = AnswerFormats.TrimLeadingZeros(data.Substring(104, 4));
            intervalForWatchdog = AnswerFormats.TrimLeadingZeros(data.Substring(108, 1));
            dataFormatToControlCentre = data.Substring(109, 1);
            // Unlike the other length slots, the PIN length is a single character and is used
            // without TrimLeadingZeros; the PIN value slot after it is nine characters, offsets
            // 111 to 119.
            PINLength = data.Substring(110, 1);
            PIN = AnswerFormats.ToStringWithLength(data.Substring(111, 9), PINLength);
            operatorSetMode = data.Substring(120, 1);
            operatorDelaySet = AnswerFormats.TrimLeadingZeros(data.Substring(121, 2));
            // The final slot at offset 123 is the 124th character, so no reserved tail remains.
            cyclicalQueryOfCallForwarding = data.Substring(123, 1);
        }
        /// <summary>
        /// Returns all properties and it's values
        /// </summary>
        /// <returns>Dictionary that contains all influenxing properties and it's values</returns>
        public override Dictionary<string, string> GetProperties()
        {
            // Every parsed field appears here; the listing order differs from the slot order,
            // since CountryCode is listed before DataSaving/Compression although it sits after it
            // in the payload.
            return new Dictionary<string, string>()
            {
                {"LengthOfStringPowerSupplyCompanyIdentification", powerSupplyCompanyIdentificationLength},
                {"PowerSupplyCompanyIdentification", powerSupplyCompanyIdentification},
                {"LengthOfStringDeviceAddress", deviceAddressLength},
                {"DeviceAddress", deviceAddress},
                {"LengthOfStringSetPassword", setPasswordLength},
                {"SetPassword", setPassword},
                {"ControlCentrePasswordActivity", controlCentrePasswordActivity},
                {"LengthOfStringControlCentrePassword", controlCentrePasswordLength},
                {"ControlCentrePassword", controlCentrePassword},
                {"LengthOfStringCommunicationID", communicationIdLength},
                {"CommunicationID", communicationId},
                {"DataFormatToMeterInterface", dataFormatToMeterInterface},
                {"ModeCMonitoring", modeCMonitoring},
                {"TransferTimeout", transferTimeout},
                {"CallAnsweringDelay", callAnsweringDelay},
                {"StartBaudRate", startBaudRate},
                {"BearerService", bearerService},
                {"CountryCode", countryCode},
                {"DataSaving/Compression", dataSavingOrCompression},
                {"Enable/DisableDailyWatchdog", dailyWatchdog},
                {"TimeForDailyWatchdog", timeForDailyWatchdog},
                {"IntervalForWatchdog", intervalForWatchdog},
                {"DataFormatToControlCentre", dataFormatToControlCentre},
                {"LengthOfStringPIN", PINLength},
                {"PIN", PIN},
                {"OperatorSetMode", operatorSetMode},
                {"OperatorDelaySet", operatorDelaySet},
                {"CyclicalQueryOfTheCallForwarding", cyclicalQueryOfCallForwarding},
            };
        }

        /// <summary>
        /// Creates meter's answer
        /// </summary>
        /// <returns>Meter's answer</returns>
        public override string ToOutMessage()
        {
            // Each dictionary pair becomes one parameter string via CreateParamString;
            // CreateParamsString combines the array, and CreateAnswer wraps the result with true
            // as its first argument and the inherited timestamps.
            return AnswerFormats.CreateAnswer(true,
                    AnswerFormats.CreateParamsString(
                        (from pair in GetProperties() select AnswerFormats.CreateParamString(pair.Key, pair.Value)).ToArray()),
                    timestamp1, timestamp2);
        }

        /// <summary>
        /// Regular expression that describes format of answer info block
        /// </summary>
        public static Regex Format { get { return format; } }
    }

}
