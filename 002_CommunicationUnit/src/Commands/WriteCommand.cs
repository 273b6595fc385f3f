/*
 * Builds write frames for two parameter classes of a device, 79 and 82, each filled from a read
 * answer of the same class combined with user arguments. Init must run first: it copies every
 * value of the single ReadClass79Answer or ReadClass82Answer into a name-keyed dictionary, merges
 * it with the parsed arguments, logs the result, checks lengths when the CheckInputData setting is
 * true, and stores the normalized strings in fields. ToSUTMessages then concatenates those fields
 * into one framed message and, when AutoTransferParameters is true, appends the messages of a new
 * ParameterTransferCommand. Both settings are parsed again on every call, so a bad value fails at
 * that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Writes class 79 parameters. Its state is filled only by Init, so a caller needs an answer
    /// from a class 79 read before it can build the write frame; the same object holds the values
    /// until Init runs again.
    /// </summary>
    class WriteClass79Command : Command
    {         
        /// <summary>
        /// Each field holds one parameter as the text that goes into the frame. Init assigns all of
        /// them; until then they are null, and C# string concatenation turns null into an empty
        /// string, so calling ToSUTMessages before Init yields a frame with empty data instead of
        /// an error.
        /// </summary>
        string powerSupplyCompanyIdentificationLength;
        string powerSupplyCompanyIdentification;
        string deviceAddressLength;
        string deviceAddress;
        string setPasswordLength;
        string setPassword;
        string controlCentrePasswordActivity;
        string controlCentrePasswordLength;
        string controlCentrePassword;
        string communicationIdLength;
        string communicationId;
        string dataFormatToMeterInterface; 
        string modeCMonitoring;       
        string transferTimeout;
        string callAnsweringDelay;
        string startBaudRate;
        string bearerService;
        string dataSavingOrCompression;
        string countryCode;
        string dailyWatchdog;
        string timeForDailyWatchdog;
        string intervalForWatchdog;
        string dataFormatToControlCentre;
        string PINLength;
        string PIN;
        string operatorSetMode;
        string operatorDelaySet;
        string cyclicalQueryOfCallForwarding;

        /// <summary>
        /// Raw argument strings given at construction; they are parsed only inside Init, so
        /// malformed arguments surface there and not in the constructor.
        /// </summary>
        List<string> data;
        /// <summary>
        /// Only stores the reference to the list; later changes the caller makes to that list
        /// before Init are seen by Init.
        /// </summary>
        public WriteClass79Command(List<string> data):base(){
            this.data = data;
        }

        /// <summary>
        /// Produces one framed write message, optionally followed by the messages of a parameter
        /// transfer, all from the fields set by Init.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // Field order here is the layout of the data block. It matches the Init order list
            // except that dataSavingOrCompression comes before countryCode here, while the list
            // and the log put CountryCode first; a maintainer reordering either must keep the
            // frame order deliberately.
            string commandData = powerSupplyCompanyIdentificationLength +
                        powerSupplyCompanyIdentification +
                        deviceAddressLength +
                        deviceAddress +
                        setPasswordLength +
                        setPassword +
                        controlCentrePasswordActivity +
                        controlCentrePasswordLength +
                        controlCentrePassword +
                        communicationIdLength +
                        communicationId +
                        dataFormatToMeterInterface + 
                        modeCMonitoring +       
                        transferTimeout +
                        callAnsweringDelay +
                        startBaudRate +
                        bearerService +
                        dataSavingOrCompression +
                        countryCode +
                        dailyWatchdog+
                        timeForDailyWatchdog +
                        intervalForWatchdog +
                        dataFormatToControlCentre +
                        PINLength +
                        PIN+
                        operatorSetMode +
                        operatorDelaySet +
                        cyclicalQueryOfCallForwarding;
            // The literal after STX is the fixed part that selects class 79; the class 82 command
            // differs only in this literal and its data. The data block and the configured
            // password each sit in their own parentheses, and ETX closes the message.
            string message = "W1" +
                            STX +
                            "C7900000000" +
                            "(" + commandData + ")" +
                            "(" + Properties.Settings.Default.Password + ")"
                            + ETX;

            // SOH is placed in front, but getBCC is called on message alone, so the check value
            // covers the text from "W1" through ETX and is appended last; adding a prefix to
            // message would change the check value.
            string[] toReturn = new string[]{SOH +
                            message +
                            message.getBCC()
                            };
            
            // bool.TryParse accepts only true or false in any letter case, with surrounding white
            // space ignored; anything else, including an empty setting, throws
            // InvalidConfigException before anything is returned.
            bool doAutomaticallyInitParameters = false;
            if (!bool.TryParse(Properties.Settings.Default.AutoTransferParameters, out doAutomaticallyInitParameters)) {
                throw new InvalidConfigException("AutoTransferParameters", Properties.Settings.Default.AutoTransferParameters);
            }
            if (doAutomaticallyInitParameters)
            {
                // The transfer messages are appended after the write frame, so a sender that walks
                // the array in order sends the write first.
                toReturn = toReturn.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();
            }
            return toReturn; 
        }

        /// <summary>
        /// This command has no single expected answer; any caller reading this property gets
        /// NotSupportedException.
        /// </summary>
        public override Answer ExpectedAnswer
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Fills every field from one read answer plus the arguments; it must be called before
        /// ToSUTMessages. Validation stops at the first failing parameter and throws, leaving
        /// earlier fields already overwritten and later ones with their previous values.
        /// </summary>
        public override void Init(List<Answer> answers)
        {            
            // Exactly one answer of type ReadClass79Answer is required; an empty list, two answers
            // or another answer type all throw the same InvalidInputAnswerException.
            if (answers.Count != 1 || !(answers[0] is ReadClass79Answer))
            {
                throw new InvalidInputAnswerException(typeof(ReadClass79Answer));
            }
            ReadClass79Answer ans = answers[0] as ReadClass79Answer;
            // Seeds the dictionary with the values the device reported, so every parameter has a
            // value even when the arguments name only some of them. The keys are distinct
            // literals, so Add never sees a duplicate here.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("LengthOfStringPowerSupplyCompanyIdentification", ans.powerSupplyCompanyIdentificationLength);
            parameters.Add("PowerSupplyCompanyIdentification", ans.powerSupplyCompanyIdentification);
            parameters.Add("LengthOfStringDeviceAddress", ans.deviceAddressLength);
            parameters.Add("DeviceAddress", ans.deviceAddress);
            parameters.Add("LengthOfStringSetPassword", ans.setPasswordLength);
            parameters.Add("SetPassword", ans.setPassword);
            parameters.Add("ControlCentrePasswordActivity", ans.controlCentrePasswordActivity); 
            parameters.Add("LengthOfStringControlCentrePassword", ans.controlCentrePasswordLength);
            parameters.Add("ControlCentrePassword", ans.controlCentrePassword);
            parameters.Add("LengthOfStringCommunicationID", ans.communicationIdLength);
            parameters.Add("CommunicationID", ans.communicationId);
            parameters.Add("DataFormatToMeterInterface", ans.dataFormatToMeterInterface);
            parameters.Add("ModeCMonitoring", ans.modeCMonitoring);
            parameters.Add("TransferTimeout", ans.transferTimeout);
            parameters.Add("CallAnsweringDelay", ans.callAnsweringDelay);
            parameters.Add("StartBaudRate", ans.startBaudRate);
            parameters.Add("BearerService", ans.bearerService);
            parameters.Add("CountryCode", ans.countryCode);
            parameters.Add("DataSaving/Compression", ans.dataSavingOrCompression);
            parameters.Add("Enable/DisableDailyWatchdog", ans.dailyWatchdog);
            parameters.Add("TimeForDailyWatchdog", ans.timeForDailyWatchdog);
            parameters.Add("IntervalForWatchdog", ans.intervalForWatchdog);
            parameters.Add("DataFormatToControlCentre", ans.dataFormatToControlCentre);
            parameters.Add("LengthOfStringPIN", ans.PINLength);
            parameters.Add("PIN", ans.PIN);
            parameters.Add("OperatorSetMode", ans.operatorSetMode);
            parameters.Add("OperatorDelaySet", ans.operatorDelaySet);
            parameters.Add("CyclicalQueryOfTheCallForwarding", ans.cyclicalQueryOfCallForwarding);        
            // Inside this block an IndexOutOfRangeException is reported as a missing parameter
            // value and a KeyNotFoundException as missing parameters, both rethrown as
            // ArgumentException; InvalidConfigException and the ArgumentExceptions thrown by the
            // checks pass through unchanged.
            try
            {
                // The merged dictionary replaces the seeded one, and every lookup below reads from
                // it; a key that is absent after merging makes the indexer throw
                // KeyNotFoundException, which the catch turns into the "Not all parameters are
                // specified." error.
                parameters = CommandCommon.Merge(parameters, CommandCommon.ParseArguments(data));
                // Gives each known key its position for logging. The list must contain every key
                // that can appear after merging, because the sort below looks up order[k] for each
                // key.
                Dictionary<string, int> order = CommandCommon.CreateOrderNums(
                    new string[] { "LengthOfStringPowerSupplyCompanyIdentification", "PowerSupplyCompanyIdentification", "LengthOfStringDeviceAddress", "DeviceAddress",
                        "LengthOfStringSetPassword", "SetPassword", "ControlCentrePasswordActivity", "LengthOfStringControlCentrePassword", 
                        "ControlCentrePassword", "LengthOfStringCommunicationID", "CommunicationID",
                        "DataFormatToMeterInterface", "ModeCMonitoring", "TransferTimeout", "CallAnsweringDelay", "StartBaudRate", "BearerService", "CountryCode", 
                        "DataSaving/Compression", "Enable/DisableDailyWatchdog", "TimeForDailyWatchdog", "IntervalForWatchdog", "DataFormatToControlCentre",                   
                        "LengthOfStringPIN", "PIN", "OperatorSetMode", "OperatorDelaySet", "CyclicalQueryOfTheCallForwarding" });

                // OrderBy runs lazily when the loop starts; if the merged dictionary holds a key
                // missing from the order list, order[k] throws KeyNotFoundException here, before
                // any validation. Values are logged before they are checked, so rejected values
                // still appear in the log.
                foreach (string k in parameters.Keys.OrderBy(k => order[k]))
                {
                    // The passwords and the PIN are masked, but their lengths are still logged.
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", k, k == "SetPassword" || k == "ControlCentrePassword" || k == "PIN" ? "******" : parameters[k], parameters[k].Length);
                }

                // Read inside the try, but InvalidConfigException is not one of the caught types,
                // so a bad setting propagates as is. When CheckInput is false, every length check
                // below only skips the throw; the value is still stored and normalized.
                bool CheckInput = false;
                if (!bool.TryParse(Properties.Settings.Default.CheckInputData, out CheckInput))
                {
                    throw new InvalidConfigException("CheckInputData", Properties.Settings.Default.CheckInputData);
                }

                // Length fields allow at most two characters: with CheckInput true, "123" (length
                // 3) throws, while "7" passes and is normalized with fillStartWithZeros(2). Only
                // the length is checked, not whether the text is numeric or matches the length of
                // the string it describes.
                powerSupplyCompanyIdentificationLength = parameters["LengthOfStringPowerSupplyCompanyIdentification"];
                if (powerSupplyCompanyIdentificationLength.Length>2){ 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringPowerSupplyCompanyIdentification"); }
                }
                powerSupplyCompanyIdentificationLength = powerSupplyCompanyIdentificationLength.fillStartWithZeros(2);

                // Text fields allow up to 16 characters and are normalized at the end with
                // fillEndWithZeros(16), unlike the length fields, which use the start.
                powerSupplyCompanyIdentification = parameters["PowerSupplyCompanyIdentification"];
                if (powerSupplyCompanyIdentification.Length > 16) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter PowerSupplyCompanyIdentification"); }
                }
                powerSupplyCompanyIdentification = powerSupplyCompanyIdentification.fillEndWithZeros(16);

                deviceAddressLength = parameters["LengthOfStringDeviceAddress"];
                if (deviceAddressLength.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringDeviceAddress"); } 
                }
                deviceAddressLength = deviceAddressLength.fillStartWithZeros(2);

                deviceAddress = parameters["DeviceAddress"];
                if (deviceAddress.Length > 16) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter DeviceAddress"); } 
                }
                deviceAddress = deviceAddress.fillEndWithZeros(16);

                setPasswordLength = parameters["LengthOfStringSetPassword"];
                if (setPasswordLength.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringSetPassword"); } 
                }
                setPasswordLength = setPasswordLength.fillStartWithZeros(2);

                setPassword = parameters["SetPassword"];
                if (setPassword.Length > 16) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter SetPassword"); } 
                }
                setPassword = setPassword.fillEndWithZeros(16);

                // One-character fields must be exactly one character long, so an empty value fails
                // just like "12". They are stored without any padding call, so with CheckInput
                // false a value of another length goes into the frame at its raw length.
                controlCentrePasswordActivity = parameters["ControlCentrePasswordActivity"];
                if (controlCentrePasswordActivity.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter ControlCentrePasswordActivity"); } 
                }
                
                controlCentrePasswordLength = parameters["LengthOfStringControlCentrePassword"];
                if (controlCentrePasswordLength.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringControlCentrePassword"); } 
                }
                controlCentrePasswordLength = controlCentrePasswordLength.fillStartWithZeros(2);

                controlCentrePassword = parameters["ControlCentrePassword"];
                if (controlCentrePassword.Length > 16) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter ControlCentrePassword"); } 
                }
                controlCentrePassword = controlCentrePassword.fillEndWithZeros(16);

                communicationIdLength = parameters["LengthOfStringCommunicationID"];
                if (communicationIdLength.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringCommunicationID"); } 
                }
                communicationIdLength = communicationIdLength.fillStartWithZeros(2);

                communicationId = parameters["CommunicationID"];
                if (communicationId.Length > 16) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter CommunicationID"); } 
                }
                communicationId = communicationId.fillEndWithZeros(16);

                dataFormatToMeterInterface = parameters["DataFormatToMeterInterface"];
                if (dataFormatToMeterInterface.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter DataFormatToMeterInterface"); } 
                }

                modeCMonitoring = parameters["ModeCMonitoring"];
                if (modeCMonitoring.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter ModeCMonitoring"); } 
                }

                // TransferTimeout and CallAnsweringDelay follow the two-character rule of the
                // length fields, including normalization with fillStartWithZeros(2).
                transferTimeout = parameters["TransferTimeout"];
                if (transferTimeout.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter TransferTimeout"); } 
                }
                transferTimeout = transferTimeout.fillStartWithZeros(2);

                callAnsweringDelay = parameters["CallAnsweringDelay"];
                if (callAnsweringDelay.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter CallAnsweringDelay"); } 
                }
                callAnsweringDelay = callAnsweringDelay.fillStartWithZeros(2);

                startBaudRate = parameters["StartBaudRate"];
                if (startBaudRate.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter StartBaudRate"); } 
                }

                bearerService = parameters["BearerService"];
                if (bearerService.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter BearerService"); } 
                }
                bearerService = bearerService.fillStartWithZeros(2);

                dataSavingOrCompression = parameters["DataSaving/Compression"];
                if (dataSavingOrCompression.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter DataSaving/Compression"); } 
                }

                countryCode = parameters["CountryCode"];
                if (countryCode.Length > 2) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter CountryCode"); } 
                }
                countryCode = countryCode.fillStartWithZeros(2);

                dailyWatchdog = parameters["Enable/DisableDailyWatchdog"];
                if (dailyWatchdog.Length != 1) {
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter Enable/DisableDailyWatchdog"); } 
                }

                // This is the only four-character field in class 79: up to four characters pass
                // and are normalized with fillStartWithZeros(4); "12345" throws when CheckInput is
                // true.
                timeForDailyWatchdog = parameters["TimeForDailyWatchdog"];
                if (timeForDailyWatchdog.Length > 4) {
                    if (CheckInput) { throw new ArgumentException("Invalid value of the parameter TimeForDailyWatchdog"); } 
                }
                timeForDailyWatchdog = timeForDailyWatchdog.fillStartWithZeros(4);

                intervalForWatchdog = parameters["IntervalForWatchdog"];
                if (intervalForWatchdog.Length != 1) {
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter IntervalForWatchdog"); } 
                }

                dataFormatToControlCentre = parameters["DataFormatToControlCentre"];
                if (dataFormatToControlCentre.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter DataFormatToControlCentre"); } 
                }

                // Unlike the other length fields, the PIN length must be exactly one character and
                // is not padded, while the PIN itself may have up to nine.
                PINLength = parameters["LengthOfStringPIN"];
                if (PINLength.Length != 1) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter LengthOfStringPIN"); } 
                }

                // The PIN is normalized at the end to nine characters with fillEndWithZeros(9);
                // the log above shows its length but masks its content.
                PIN = parameters["PIN"];
                if (PIN.Length > 9) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter PIN"); } 
                }
                PIN = PIN.fillEndWithZeros(9);

                operatorSetMode = parameters["OperatorSetMode"];
                if (operatorSetMode.Length!=1){
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter OperatorSetMode"); } 
                }
                
                // OperatorDelaySet uses the two-character rule, while OperatorSetMode above must
                // be exactly one character.
                operatorDelaySet = parameters["OperatorDelaySet"];
                if (operatorDelaySet.Length > 2){ 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter OperatorDelaySet"); } 
                }
                operatorDelaySet = operatorDelaySet.fillStartWithZeros(2);

                // Last field; its check runs only after all earlier ones passed, so the first
                // invalid parameter in this sequence is the one named in the exception.
                cyclicalQueryOfCallForwarding = parameters["CyclicalQueryOfTheCallForwarding"];
                if (cyclicalQueryOfCallForwarding.Length != 1)
                { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter CyclicalQueryOfTheCallForwarding"); } 
                }
            }
            catch (IndexOutOfRangeException)
            { throw new ArgumentException("Value for parameter is not specified."); }
            catch (KeyNotFoundException)
            { throw new ArgumentException("Not all parameters are specified."); }
      
        }


    }

    /// <summary>
    /// Writes class 82 parameters with the same life cycle as the class 79 command: Init from one
    /// ReadClass82Answer and the arguments, then ToSUTMessages from the stored fields.
    /// </summary>
    class WriteClass82Command : Command
    {
        /// <summary>
        /// Field values set by Init; like class 79, null fields before Init become empty text in
        /// the frame.
        /// </summary>
        string GPRSFunctionIsActive;
        string serverPort1;
        string serverPort2;
        string checkSourceIp;
        string checkSourcePort;
        string sourceIp1;
        string sourcePort1;
        string sourceIp2;
        string sourcePort2;
        string sourceIp3;
        string sourcePort3;
        string sourceIp4;
        string sourcePort4;
        string sourceIp5;
        string sourcePort5;
        string connectionTestActivated;
        string intervalForPingTest;
        string pingIp1;
        string pingIp2;
        string pingIp3;
        string pingIp4;
        string pingIp5;
        string connectionTimeout;
        string numberOfAttempts;
        string serverTimeout;
        string waitTimeAfterFailedLogins;
        string pingPort;

        /// <summary>
        /// Raw argument strings, parsed only in Init.
        /// </summary>
        List<string> data; 

        public WriteClass82Command(List<string> data) : base()
        {
            this.data = data;
        }

        /// <summary>
        /// Same framing and optional parameter transfer as class 79, with the class 82 literal and
        /// data block.
        /// </summary>
        public override string[] ToSUTMessages()
        { 
             // The concatenation order here matches the Init order list and the log one to one, so
             // the frame layout can be read from that list.
             string commandData = GPRSFunctionIsActive + 
                        serverPort1 +
                        serverPort2 +
                        checkSourceIp +
                        checkSourcePort +
                        sourceIp1 +
                        sourcePort1 +
                        sourceIp2 +
                        sourcePort2 +
                        sourceIp3 +
                        sourcePort3 +
                        sourceIp4 +
                        sourcePort4 +
                        sourceIp5 +
                        sourcePort5 +
                        connectionTestActivated +
                        intervalForPingTest +
                        pingIp1 +
                        pingIp2 +
                        pingIp3 +
                        pingIp4 +
                        pingIp5 +
                        connectionTimeout +
                        numberOfAttempts +
                        serverTimeout +
                        waitTimeAfterFailedLogins +
                        pingPort;
            // Only the literal after STX and the data block differ from the class 79 message; the
            // password setting is framed the same way.
            string message = "W1" +
                            STX +
                            "C8200000000" +
                            "(" + commandData + ")" +
                            "(" + Properties.Settings.Default.Password + ")"
                            + ETX;

             // The check value from getBCC covers message only, not the leading SOH.
             string[] toReturn = new string[]{SOH +
                            message +
                            message.getBCC()
                            };
            // Same strict parse as in class 79: a setting that is not true or false in some letter
            // case throws InvalidConfigException.
            bool doAutomaticallyInitParameters = false;
            if (!bool.TryParse(Properties.Settings.Default.AutoTransferParameters, out doAutomaticallyInitParameters))
            {
                throw new InvalidConfigException("AutoTransferParameters", Properties.Settings.Default.AutoTransferParameters);
            }
            if (doAutomaticallyInitParameters)
            {
                toReturn = toReturn.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();
            }
            return toReturn; 
        }

        /// <summary>
        /// No single expected answer exists for this write; reading the property throws
        /// NotSupportedException.
        /// </summary>
        public override Answer ExpectedAnswer
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Overwrites every field in the order of the checks below; the first failing check throws
        /// and leaves later fields unchanged.
        /// </summary>
        public override void Init(List<Answer> answers)
        {
            // Exactly one ReadClass82Answer is accepted; any other count or type throws
            // InvalidInputAnswerException naming that type.
            if (answers.Count != 1 || !(answers[0] is ReadClass82Answer))
            {
                throw new InvalidInputAnswerException(typeof(ReadClass82Answer));
            }
            ReadClass82Answer ans = answers[0] as ReadClass82Answer;
            // Defaults come from the device answer, so unspecified arguments keep the values read
            // from the device.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("GPRSFunctionIsActive", ans.GPRSFunctionIsActive);
            parameters.Add("ServerPort1", ans.serverPort1);
            parameters.Add("ServerPort2", ans.serverPort2);
            parameters.Add("CheckSourceIPOfTheCommunication", ans.checkSourceIp);
            parameters.Add("CheckSourcePortOfTheCommunication", ans.checkSourcePort);
            parameters.Add("SourceIP1ForPermittedAccess", ans.sourceIp1);
            parameters.Add("SourcePort1ForPermittedAccess", ans.sourcePort1);
            parameters.Add("SourceIP2ForPermittedAccess", ans.sourceIp2);
            parameters.Add("SourcePort2ForPermittedAccess", ans.sourcePort2);
            parameters.Add("SourceIP3ForPermittedAccess", ans.sourceIp3);
            parameters.Add("SourcePort3ForPermittedAccess", ans.sourcePort3);
            parameters.Add("SourceIP4ForPermittedAccess", ans.sourceIp4);
            parameters.Add("SourcePort4ForPermittedAccess", ans.sourcePort4);
            parameters.Add("SourceIP5ForPermittedAccess", ans.sourceIp5);
            parameters.Add("SourcePort5ForPermittedAccess", ans.sourcePort5);
            parameters.Add("ConnectionTesViaPingActivated", ans.connectionTestActivated);
            parameters.Add("TimeIntervalForPingTest", ans.intervalForPingTest);
            parameters.Add("IPAddress1ForPingTest", ans.pingIp1);
            parameters.Add("IPAddress2ForPingTest", ans.pingIp2);
            parameters.Add("IPAddress3ForPingTest", ans.pingIp3);
            parameters.Add("IPAddress4ForPingTest", ans.pingIp4);
            parameters.Add("IPAddress5ForPingTest", ans.pingIp5);
            parameters.Add("ConnectionTimeoutForAFailedGPRSLoginAttempt", ans.connectionTimeout);
            parameters.Add("NumberOfDialingAttemptsToGPRSServiceBeforeModuleReset", ans.numberOfAttempts);
            parameters.Add("ServerTimeoutUntilDisconnect", ans.serverTimeout);
            parameters.Add("WaitingTimeAfterXFailedGPRSLoginAttempts", ans.waitTimeAfterFailedLogins);
            parameters.Add("PingPort", ans.pingPort);
            // Same exception translation as class 79: IndexOutOfRangeException and
            // KeyNotFoundException become ArgumentException, everything else propagates.
            try
            {
                // Merged values replace the defaults; a key lost in merging makes the indexer
                // below throw KeyNotFoundException.
                parameters = CommandCommon.Merge(parameters, CommandCommon.ParseArguments(data));
                // Position of each key for the log; every key in the merged dictionary must be
                // listed, or the sort throws KeyNotFoundException.
                Dictionary<string, int> order = CommandCommon.CreateOrderNums(
                    new string[] { "GPRSFunctionIsActive", 
                        "ServerPort1", 
                        "ServerPort2",
                        "CheckSourceIPOfTheCommunication", 
                        "CheckSourcePortOfTheCommunication", 
                        "SourceIP1ForPermittedAccess", 
                        "SourcePort1ForPermittedAccess", 
                        "SourceIP2ForPermittedAccess", 
                        "SourcePort2ForPermittedAccess", 
                        "SourceIP3ForPermittedAccess", 
                        "SourcePort3ForPermittedAccess", 
                        "SourceIP4ForPermittedAccess", 
                        "SourcePort4ForPermittedAccess", 
                        "SourceIP5ForPermittedAccess", 
                        "SourcePort5ForPermittedAccess",
                        "ConnectionTesViaPingActivated", 
                        "TimeIntervalForPingTest", 
                        "IPAddress1ForPingTest", 
                        "IPAddress2ForPingTest", 
                        "IPAddress3ForPingTest", 
                        "IPAddress4ForPingTest", 
                        "IPAddress5ForPingTest", 
                        "ConnectionTimeoutForAFailedGPRSLoginAttempt", 
                        "NumberOfDialingAttemptsToGPRSServiceBeforeModuleReset", 
                        "ServerTimeoutUntilDisconnect", 
                        "WaitingTimeAfterXFailedGPRSLoginAttempts", 
                        "PingPort"});

                foreach (string k in parameters.Keys.OrderBy(k => order[k]))
                {
                    // Unlike class 79, nothing is masked here: every value is logged in full with
                    // its length, before validation.
                    Logger.Log.InfoFormat("{0} value is: {1}. Length: {2}", k, parameters[k], parameters[k].Length);
                }

                // Parsed on each Init; with CheckInput false, length violations are kept and
                // passed on to the padding calls or into the frame.
                bool CheckInput = false;
                if (!bool.TryParse(Properties.Settings.Default.CheckInputData, out CheckInput))
                {
                    throw new InvalidConfigException("CheckInputData", Properties.Settings.Default.CheckInputData);
                }

                // Flags must be exactly one character and are stored without padding, so an empty
                // value fails the check.
                GPRSFunctionIsActive = parameters["GPRSFunctionIsActive"];
                if (GPRSFunctionIsActive.Length != 1){ 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter GPRSFunctionIsActive"); } 
                }

                // Ports allow up to five characters and are normalized with fillStartWithZeros(5);
                // five is the number of digits in 65535, but only the length is checked, so
                // "99999" passes and "123456" throws when CheckInput is true.
                serverPort1 = parameters["ServerPort1"];
                if (serverPort1.Length > 5){
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter ServerPort1"); } 
                }
                serverPort1 = serverPort1.fillStartWithZeros(5);

                serverPort2 = parameters["ServerPort2"];
                if (serverPort2.Length > 5) { 
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter ServerPort2"); } 
                }
                serverPort2 = serverPort2.fillStartWithZeros(5);

                checkSourceIp = parameters["CheckSourceIPOfTheCommunication"];
                if (checkSourceIp.Length != 1) {
                    if (CheckInput)
                    { throw new ArgumentException("Invalid value of the parameter CheckSourceIPOfTheCommunication"); } 
                }

                checkSourcePort = parameters["CheckSourcePortOfTheCommunication"];
                if (checkSourcePort.Length != 1) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter CheckSourcePortOfTheCommunication"); } 
                }

                sourceIp1 = parameters["SourceIP1ForPermittedAccess"];
                if (sourceIp1.Length > 15) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourceIP1ForPermittedAccess"); } 
                }
                // IP fields use fillIPWithZeros, which takes no width argument, unlike the port
                // and timeout fields.
                sourceIp1 = sourceIp1.fillIPWithZeros();
                
                sourcePort1 = parameters["SourcePort1ForPermittedAccess"];
                if (sourcePort1.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourcePort1ForPermittedAccess"); } 
                }
                sourcePort1 = sourcePort1.fillStartWithZeros(5);

                sourceIp2 = parameters["SourceIP2ForPermittedAccess"];
                if (sourceIp2.Length > 15) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourceIP2ForPermittedAccess"); } 
                }
                sourceIp2 = sourceIp2.fillIPWithZeros();
                
                sourcePort2 = parameters["SourcePort2ForPermittedAccess"];
                if (sourcePort2.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourcePort2ForPermittedAccess"); } 
                }
                sourcePort2 = sourcePort2.fillStartWithZeros(5);

                sourceIp3 = parameters["SourceIP3ForPermittedAccess"];
                if (sourceIp3.Length > 15){
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourceIP3ForPermittedAccess"); } 
                }
                sourceIp3 = sourceIp3.fillIPWithZeros();
                
                sourcePort3 = parameters["SourcePort3ForPermittedAccess"];
                if (sourcePort3.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourcePort3ForPermittedAccess"); } 
                }
                sourcePort3 = sourcePort3.fillStartWithZeros(5);

                sourceIp4 = parameters["SourceIP4ForPermittedAccess"];
                if (sourceIp4.Length > 15)
                { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourceIP4ForPermittedAccess"); } }
                sourceIp4 = sourceIp4.fillIPWithZeros();
                
                sourcePort4 = parameters["SourcePort4ForPermittedAccess"];
                if (sourcePort4.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourcePort4ForPermittedAccess"); } 
                }
                sourcePort4 = sourcePort4.fillStartWithZeros(5);

                sourceIp5 = parameters["SourceIP5ForPermittedAccess"];
                if (sourceIp5.Length > 15) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourceIP5ForPermittedAccess"); }
                }
                sourceIp5 = sourceIp5.fillIPWithZeros();

                sourcePort5 = parameters["SourcePort5ForPermittedAccess"];
                if (sourcePort5.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter SourcePort5ForPermittedAccess"); } 
                }
                sourcePort5 = sourcePort5.fillStartWithZeros(5);

                connectionTestActivated = parameters["ConnectionTesViaPingActivated"];
                if (connectionTestActivated.Length != 1) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter ConnectionTesViaPingActivated"); } 
                }

                // The ping interval allows up to four characters and is normalized with
                // fillStartWithZeros(4).
                intervalForPingTest = parameters["TimeIntervalForPingTest"];
                if (intervalForPingTest.Length > 4) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter TimeIntervalForPingTest"); } 
                }
                intervalForPingTest = intervalForPingTest.fillStartWithZeros(4);

                pingIp1 = parameters["IPAddress1ForPingTest"];
                if (pingIp1.Length > 15) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter IPAddress1ForPingTest"); } 
                }
                pingIp1 = pingIp1.fillIPWithZeros();
                
                pingIp2 = parameters["IPAddress2ForPingTest"];
                if (pingIp2.Length > 15) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter IPAddress2ForPingTest"); } 
                }
                pingIp2 = pingIp2.fillIPWithZeros();
                
                pingIp3 = parameters["IPAddress3ForPingTest"];
                if (pingIp3.Length > 15) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter IPAddress3ForPingTest"); } 
                }
                pingIp3 = pingIp3.fillIPWithZeros();
                
                pingIp4 = parameters["IPAddress4ForPingTest"];
                if (pingIp4.Length > 15) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter IPAddress4ForPingTest"); } 
                }
                pingIp4 = pingIp4.fillIPWithZeros();

                pingIp5 = parameters["IPAddress5ForPingTest"];
                if (pingIp5.Length > 15) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter IPAddress5ForPingTest"); } 
                }
                pingIp5 = pingIp5.fillIPWithZeros();
                
                // The three timeout and wait fields share a three-character limit: "1000" throws
                // when CheckInput is true, while "30" passes and is normalized with
                // fillStartWithZeros(3).
                connectionTimeout = parameters["ConnectionTimeoutForAFailedGPRSLoginAttempt"];
                if (connectionTimeout.Length > 3) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter ConnectionTimeoutForAFailedGPRSLoginAttempt"); } 
                }
                connectionTimeout = connectionTimeout.fillStartWithZeros(3);

                // The attempt count must be exactly one character and is not padded, so at most
                // one character reaches the frame when CheckInput is true.
                numberOfAttempts = parameters["NumberOfDialingAttemptsToGPRSServiceBeforeModuleReset"];
                if (numberOfAttempts.Length != 1) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter NumberOfDialingAttemptsToGPRSServiceBeforeModuleReset"); } 
                }
                serverTimeout = parameters["ServerTimeoutUntilDisconnect"];
                if (serverTimeout.Length > 3) { 
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter ServerTimeoutUntilDisconnect"); } 
                }
                serverTimeout = serverTimeout.fillStartWithZeros(3);

                waitTimeAfterFailedLogins = parameters["WaitingTimeAfterXFailedGPRSLoginAttempts"];
                if (waitTimeAfterFailedLogins.Length > 3) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter WaitingTimeAfterXFailedGPRSLoginAttempts"); } 
                }
                waitTimeAfterFailedLogins = waitTimeAfterFailedLogins.fillStartWithZeros(3);

                // The ping port follows the same five-character rule as the other ports and is the
                // last field in both the check sequence and the frame.
                pingPort = parameters["PingPort"];
                if (pingPort.Length > 5) {
                    if (CheckInput) 
                    { throw new ArgumentException("Invalid value of the parameter PingPort"); } 
                }
                pingPort = pingPort.fillStartWithZeros(5);
            }
            catch (IndexOutOfRangeException)
            { throw new ArgumentException("Value for parameter is not specified."); }
            catch (KeyNotFoundException)
            { throw new ArgumentException("Not all parameters are specified."); }

        }


    }
}
