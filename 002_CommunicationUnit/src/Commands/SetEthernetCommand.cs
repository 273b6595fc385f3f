/*
 * Builds write commands for parameter classes C70, C76 and C78. Each command's Init takes the
 * current values from the matching read answer, combines them with caller arguments, logs them,
 * and checks and fills them to fixed widths. ToSUTMessages then joins those fields with fixed
 * reserved strings into one framed message. Init must run before ToSUTMessages, because the field
 * values are set only there. The CheckInputData and AutoTransferParameters settings are parsed as
 * booleans on each call, and text that does not parse raises InvalidConfigException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Represents WriteClass70 command.
    /// </summary>
    class WriteClass70Command : Command
    {
        /// <summary>
        /// Fixed strings placed between and after the editable fields in ToSUTMessages. Their
        /// position in the concatenation, not their number, decides where they land in the data
        /// block, so reordering the concatenation changes the layout.
        /// </summary>
        private const string reservedData1 = "00000";
        private const string reservedData2 = "03";
        private const string reservedData3 = "08";
        private const string reservedData4 = "0";
        private const string reservedData5 = "0";
        private const string reservedData6 = "020";
        private const string reservedData7 = "03";
        private const string reservedData8 = "1";
        private const string reservedData9 = "0";
        private const string reservedData10 = "020";
        private const string reservedData11 = "000000000000";
        private const string reservedData12 = "000";
        private const string reservedData13 = "000";
        private const string reservedData14 = "0";

        /// <summary>
        /// Init sets these fields after checking and filling them. Before Init they are null, and a
        /// null concatenates as empty text, which silently shortens the data block.
        /// </summary>
        private string targetHostnameLength;
        private string targetHostname;
        private string targetPort;
        private string loginAttemptsNumber;
        private string loginNameLength;
        private string loginName;
        private string passwordLength;
        private string password;

        /// <summary>
        /// Raw caller arguments, kept until Init parses them with CommandCommon.ParseArguments.
        /// </summary>
        List<string> data;

        public WriteClass70Command(List<string> data)
            : base()
        {
            this.data = data;
        }

        /// <summary>
        /// Must be called after Init. Otherwise every editable field is null and only the reserved
        /// strings are sent.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // With each field at its checked width, the block is 148 characters through the
            // password (2+64+5+5+2+2+2+32+2+32) plus 33 reserved characters, 181 in total. The
            // concatenation order is the order sent.
            string commandData =
                    targetHostnameLength +
                    targetHostname +
                    targetPort +
                    reservedData1 +
                    loginAttemptsNumber +
                    reservedData2 +
                    loginNameLength +
                    loginName +
                    passwordLength +
                    password +
                    reservedData3 +
                    reservedData4 +
                    reservedData5 +
                    reservedData6 +
                    reservedData7 +
                    reservedData8 +
                    reservedData9 +
                    reservedData10 +
                    reservedData11 +
                    reservedData12 +
                    reservedData13 +
                    reservedData14;

            // The body is W1, StartText, class C70, three zero fields separated by Point, the
            // bracketed data, then the configured password in its own brackets, closed by EndText.
            string commandBody = "W1" + StartText + "C70" + Point + "0"
                + Point + "0" + Point + "0" + OpenBracket
                + commandData + CloseBracket + OpenBracket
                + Settings.Default.Password + CloseBracket + EndText;

            // getBCC is computed over the body alone, so StartHeading stays outside the check
            // value. The frame is StartHeading, then the body, then the check value.
            string[] result = new string[] { StartHeading + commandBody + commandBody.getBCC() };

            bool isAuto;
            // The setting is parsed on every call and only after the frame is built, so a bad
            // value fails the whole call and no messages are returned.
            if (!bool.TryParse(Settings.Default.AutoTransferParameters, out isAuto))
            {
                throw new InvalidConfigException("AutoTransferParameters", Settings.Default.AutoTransferParameters);
            }

            if (isAuto)
            {
                // With auto transfer on, the write frame stays first and the transfer command's
                // messages follow it in the returned array.
                result = result.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();
            }

            return result;
        }

        public override void Init(List<Answer> answers)
        {
            // Exactly one answer, of the class 70 read type, is accepted. An empty list, extra
            // answers or another answer type fail here before any field is touched.
            if (answers.Count != 1 || !(answers[0] is ReadClass70Answer))
            {
                throw new InvalidInputAnswerException(typeof(ReadClass70Answer));
            }

            ReadClass70Answer answer = answers[0] as ReadClass70Answer;

            // The read answer's values seed the parameter set under the same key names that the
            // order table and the lookups below use.
            Dictionary<string, string> inputParameters = new Dictionary<string, string>();

            inputParameters.Add("LengthOfTargetIP/HostName", answer.targetHostnameLength);
            inputParameters.Add("IPAddress/HostName", answer.targetHostname);
            inputParameters.Add("TargetPort", answer.targetPort);
            inputParameters.Add("NumberOfLoginAttempts", answer.loginAttemptsNumber);
            inputParameters.Add("LengthOfIP-TLoginName", answer.loginNameLength);
            inputParameters.Add("IP-TLoginName", answer.loginName);
            inputParameters.Add("LengthOfIP-TPassword", answer.passwordLength);
            inputParameters.Add("IP-TPassword", answer.password);

            try
            {
                // Caller arguments are parsed from data and merged with the read values. An
                // IndexOutOfRangeException or KeyNotFoundException raised anywhere in this block
                // becomes an ArgumentException below.
                inputParameters = CommandCommon.Merge(inputParameters, CommandCommon.ParseArguments(data));

                // Gives each known key its rank for logging. The array order matches the field
                // order of the data block.
                Dictionary<string, int> orderNums = CommandCommon.CreateOrderNums(new string[] {
                    "LengthOfTargetIP/HostName",
                    "IPAddress/HostName",
                    "TargetPort",
                    "NumberOfLoginAttempts",
                    "LengthOfIP-TLoginName",
                    "IP-TLoginName",
                    "LengthOfIP-TPassword",
                    "IP-TPassword"
                });

                // Keys are sorted by their rank in orderNums. If a merged key is absent from that
                // table, orderNums[k] throws KeyNotFoundException, which is reported as not all
                // parameters being specified.
                foreach (string key in inputParameters.Keys.OrderBy(k => orderNums[k]).ToArray())
                {
                    // The password value is masked, but its length is still logged.
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", key, key == "IP-TPassword" ? "******" : inputParameters[key], inputParameters[key].Length);
                }

                bool checkInput;
                // CheckInputData decides only whether over-long values throw. When it is false,
                // longer values go to the fill helpers unchanged.
                if (!bool.TryParse(Settings.Default.CheckInputData, out checkInput))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                // Every field follows the same steps: look it up, reject it if longer than its
                // width while checking is on, then fill it to that width. Length and count fields
                // are filled at the start and text fields at the end. For example, a port of 80 is
                // passed to fillStartWithZeros with width 5.
                targetHostnameLength = inputParameters["LengthOfTargetIP/HostName"];
                if (targetHostnameLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfTargetIP/HostName"); }
                targetHostnameLength = CommandCommon.fillStartWithZeros(targetHostnameLength, 2);

                // The hostname slot is 64 characters wide, filled at the end.
                targetHostname = inputParameters["IPAddress/HostName"];
                if (targetHostname.Length > 64) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IPAddress/HostName"); }
                targetHostname = CommandCommon.fillEndWithZeros(targetHostname, 64);

                targetPort = inputParameters["TargetPort"];
                if (targetPort.Length > 5) if (checkInput) { throw new ArgumentException("Invalid value of the parameter TargetPort"); }
                targetPort = CommandCommon.fillStartWithZeros(targetPort, 5);

                loginAttemptsNumber = inputParameters["NumberOfLoginAttempts"];
                if (loginAttemptsNumber.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter NumberOfLoginAttempts"); }
                loginAttemptsNumber = CommandCommon.fillStartWithZeros(loginAttemptsNumber, 2);

                loginNameLength = inputParameters["LengthOfIP-TLoginName"];
                if (loginNameLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfIP-TLoginName"); }
                loginNameLength = CommandCommon.fillStartWithZeros(loginNameLength, 2);

                // Login name and password each take a 32-character slot filled at the end, while
                // their length fields take 2 characters filled at the start.
                loginName = inputParameters["IP-TLoginName"];
                if (loginName.Length > 32) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IP-TLoginName"); }
                loginName = CommandCommon.fillEndWithZeros(loginName, 32);

                passwordLength = inputParameters["LengthOfIP-TPassword"];
                if (passwordLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfIP-TPassword"); }
                passwordLength = CommandCommon.fillStartWithZeros(passwordLength, 2);

                password = inputParameters["IP-TPassword"];
                if (password.Length > 32) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IP-TPassword"); }
                password = CommandCommon.fillEndWithZeros(password, 32);
            }
            catch (IndexOutOfRangeException)
            {
                // An IndexOutOfRangeException from parsing, merging or the lookups above is
                // reported as a missing value.
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                // A KeyNotFoundException comes either from a required key absent in
                // inputParameters or from an extra key absent in orderNums. Both cases get this
                // message.
                throw new ArgumentException("Not all parameters are specified.");
            }
        }
    }

    /// <summary>
    /// Represents WriteClass76 command.
    /// </summary>
    class WriteClass76Command : Command
    {
        /// <summary>
        /// Reserved strings for the class 76 layout. reservedData1 and reservedData2 sit between
        /// the port and the login-name length, and the rest follow the password.
        /// </summary>
        private const string reservedData1 = "00000";
        private const string reservedData2 = "0";
        private const string reservedData3 = "03";
        private const string reservedData4 = "0";
        private const string reservedData5 = "000000000000000000000000000000";

        /// <summary>
        /// These hold the same kinds of values as the class 70 fields, but there is no
        /// login-attempts field here.
        /// </summary>
        private string hostnameLength;
        private string hostname;
        private string targetPort;
        private string loginNameLength;
        private string loginName;
        private string passwordLength;
        private string password;

        List<string> data;

        public WriteClass76Command(List<string> data)
            : base()
        {
            this.data = data;
        }

        /// <summary>
        /// Builds the same frame shape as the class 70 command with class code C76. Only the data
        /// block differs.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // When every field is at its width, the data is 178 characters: 2+64+5+6+2+32+2+32,
            // then 2+1+30 fixed characters. The reserved values take fixed positions in
            // this layout.
            string commandData =
                    hostnameLength +
                    hostname +
                    targetPort +
                    reservedData1 +
                    reservedData2 +
                    loginNameLength +
                    loginName +
                    passwordLength +
                    password +
                    reservedData3 +
                    reservedData4 +
                    reservedData5;

            string commandBody = "W1" + StartText + "C76" + Point + "0"
                + Point + "0" + Point + "0" + OpenBracket
                + commandData + CloseBracket + OpenBracket
                + Settings.Default.Password + CloseBracket + EndText;

            // The check value again covers only the body, not StartHeading.
            string[] result = new string[] { StartHeading + commandBody + commandBody.getBCC() };

            bool isAuto;
            // The setting is parsed after the frame is built, so a bad value discards it and
            // throws.
            if (!bool.TryParse(Settings.Default.AutoTransferParameters, out isAuto))
            {
                throw new InvalidConfigException("AutoTransferParameters", Settings.Default.AutoTransferParameters);
            }

            if (isAuto)
            {
                result = result.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();
            }

            return result;
        }

        public override void Init(List<Answer> answers)
        {
            // Only a single class 76 read answer is accepted.
            if (answers.Count != 1 || !(answers[0] is ReadClass76Answer))
            {
                throw new InvalidInputAnswerException(typeof(ReadClass76Answer));
            }

            ReadClass76Answer answer = answers[0] as ReadClass76Answer;

            // Class 76 has no login-attempts entry, so seven keys are seeded. An argument named
            // NumberOfLoginAttempts would be missing from orderNums and would fail during the
            // sort.
            Dictionary<string, string> inputParameters = new Dictionary<string, string>();

            inputParameters.Add("LengthOfTargetIP/HostName", answer.hostnameLength);
            inputParameters.Add("IPAddress/HostName", answer.hostname);
            inputParameters.Add("TargetPort", answer.targetPort);
            inputParameters.Add("LengthOfIP-TLoginName", answer.loginNameLength);
            inputParameters.Add("IP-TLoginName", answer.loginName);
            inputParameters.Add("LengthOfIP-TPassword", answer.passwordLength);
            inputParameters.Add("IP-TPassword", answer.password);

            try
            {
                // Both exception types raised from here on are rethrown as ArgumentException with
                // generic messages.
                inputParameters = CommandCommon.Merge(inputParameters, CommandCommon.ParseArguments(data));

                Dictionary<string, int> orderNums = CommandCommon.CreateOrderNums(new string[] {
                    "LengthOfTargetIP/HostName",
                    "IPAddress/HostName",
                    "TargetPort",
                    "LengthOfIP-TLoginName",
                    "IP-TLoginName",
                    "LengthOfIP-TPassword",
                    "IP-TPassword"
                });

                // The sort needs every merged key to have a rank in orderNums.
                foreach (string key in inputParameters.Keys.OrderBy(k => orderNums[k]).ToArray())
                {
                    // The password is masked in the log and only its length is shown.
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", key, key == "IP-TPassword" ? "******" : inputParameters[key], inputParameters[key].Length);
                }

                bool checkInput;
                // When checking is off, over-long values are not rejected and go straight to the
                // fill helpers.
                if (!bool.TryParse(Settings.Default.CheckInputData, out checkInput))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                // Same widths and fill directions as the class 70 command: 2, 64 and 5 for length,
                // hostname and port.
                hostnameLength = inputParameters["LengthOfTargetIP/HostName"];
                if (hostnameLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfTargetIP/HostName"); }
                hostnameLength = CommandCommon.fillStartWithZeros(hostnameLength, 2);

                hostname = inputParameters["IPAddress/HostName"];
                if (hostname.Length > 64) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IPAddress/HostName"); }
                hostname = CommandCommon.fillEndWithZeros(hostname, 64);

                targetPort = inputParameters["TargetPort"];
                if (targetPort.Length > 5) if (checkInput) { throw new ArgumentException("Invalid value of the parameter TargetPort"); }
                targetPort = CommandCommon.fillStartWithZeros(targetPort, 5);

            // Login-name length is 2 characters, filled at the start.
            loginNameLength = inputParameters["LengthOfIP-TLoginName"];
            if (loginNameLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfIP-TLoginName"); }
                loginNameLength = CommandCommon.fillStartWithZeros(loginNameLength, 2);

                loginName = inputParameters["IP-TLoginName"];
                if (loginName.Length > 32) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IP-TLoginName"); }
                loginName = CommandCommon.fillEndWithZeros(loginName, 32);

                passwordLength = inputParameters["LengthOfIP-TPassword"];
                if (passwordLength.Length > 2) if (checkInput) { throw new ArgumentException("Invalid value of the parameter LengthOfIP-TPassword"); }
                passwordLength = CommandCommon.fillStartWithZeros(passwordLength, 2);

                // The password slot is 32 characters and is filled at the end, like the login
                // name.
                password = inputParameters["IP-TPassword"];
                if (password.Length > 32) if (checkInput) { throw new ArgumentException("Invalid value of the parameter IP-TPassword"); }
                password = CommandCommon.fillEndWithZeros(password, 32);
            }
            catch (IndexOutOfRangeException)
            {
                // Reported as a missing value, whichever step above raised the exception.
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                // Covers both a missing required key and an unexpected extra key.
                throw new ArgumentException("Not all parameters are specified.");
            }
        }
    }

    /// <summary>
    /// Represents WriteClass78 command.
    /// </summary>
    class WriteClass78Command : Command
    {
        /// <summary>
        /// Fixed 40-character blocks placed before and after the delay field, plus a 30-character
        /// tail. Their contents are sent as written.
        /// </summary>
        private const string reservedData1 = "0000000000000000000000000000000000000000";
        private const string reservedData2 = "0003000500150030006000000000000000000000";
        private const string reservedData3 = "000000000000000000000000000000";

        /// <summary>
        /// Unlike the class 70 and 76 fields, this value is never filled. It is sent exactly as
        /// given.
        /// </summary>
        private string connectionAttemptsDelay;

        List<string> data;

        public WriteClass78Command(List<string> data)
            : base()
        {
            this.data = data;
        }

        public override string[] ToSUTMessages()
        {
            // With a 40-character delay, the data block is 40+40+40+30 = 150 characters.
            string commandData =
                    reservedData1 +
                    connectionAttemptsDelay +
                    reservedData2 +
                    reservedData3;

            // Same frame shape as the other classes, with class code C78.
            string commandBody = "W1" + StartText + "C78" + Point + "0"
                + Point + "0" + Point + "0" + OpenBracket
                + commandData + CloseBracket + OpenBracket
                + Settings.Default.Password + CloseBracket + EndText;

            string[] result = new string[] { StartHeading + commandBody + commandBody.getBCC() };

            bool isAuto;
            if (!bool.TryParse(Settings.Default.AutoTransferParameters, out isAuto))
            {
                throw new InvalidConfigException("AutoTransferParameters", Settings.Default.AutoTransferParameters);
            }

            if (isAuto)
            {
                // Transfer messages are appended after the write frame only when
                // AutoTransferParameters parses as true.
                result = result.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();
            }

            return result;
        }

        public override void Init(List<Answer> answers)
        {
            // Only a single class 78 read answer is accepted.
            if (answers.Count != 1 || !(answers[0] is ReadClass78Answer))
            {
                throw new InvalidInputAnswerException(typeof(ReadClass78Answer));
            }

            ReadClass78Answer answer = answers[0] as ReadClass78Answer;

            Dictionary<string, string> inputParameters = new Dictionary<string, string>();

            // This class has one editable parameter, seeded from the read answer.
            inputParameters.Add("DelayBetweenConnectionAttempts", answer.connectionAttemptsDelay);

            try
            {
                inputParameters = CommandCommon.Merge(inputParameters, CommandCommon.ParseArguments(data));

                Dictionary<string, int> orderNums = CommandCommon.CreateOrderNums(new string[] {
                    "DelayBetweenConnectionAttempts"
                });

                // With one ranked key, any other argument name fails the orderNums lookup.
                foreach (string key in inputParameters.Keys.OrderBy(k => orderNums[k]).ToArray())
                {
                    // There is no masking here, so the delay value is logged in full.
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", key, inputParameters[key], inputParameters[key].Length);
                }

                bool checkInput;
                if (!bool.TryParse(Settings.Default.CheckInputData, out checkInput))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                connectionAttemptsDelay = inputParameters["DelayBetweenConnectionAttempts"];
                // With checking on, the delay must be exactly 40 characters, because it is not
                // filled afterwards. With checking off, any length is sent, and the data block
                // length shifts by the difference.
                if (connectionAttemptsDelay.Length != 40) if (checkInput) { throw new ArgumentException("Invalid value of the parameter DelayBetweenConnectionAttempts"); }
            }
            catch (IndexOutOfRangeException)
            {
                // An IndexOutOfRangeException from parsing or merging is reported as a missing
                // value.
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                // Raised when the delay key is absent or when an argument key has no rank.
                throw new ArgumentException("Not all parameters are specified.");
            }
        }
    }
}
