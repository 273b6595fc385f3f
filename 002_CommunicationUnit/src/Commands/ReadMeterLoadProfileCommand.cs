/*
 * Parses a "--read-meter-load-profile" argument list into a device address and optional From/To
 * bounds, and turns them into one R5 frame for "P.01(From;To)". It also overrides the Command
 * members DeviceAddress, AcknowledgementData and ReadIntervalCoeff with the parsed address, "051"
 * and 10.
 */
using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal class ReadMeterLoadProfileCommand : Command
    {
        private string deviceAddress = string.Empty;
        private string from = string.Empty;
        private string to = string.Empty;

        public ReadMeterLoadProfileCommand(List<string> data)
        {
            // The first element must be exactly the command token. It is checked before the try,
            // so an empty list throws ArgumentOutOfRangeException from the indexer.
            if (data[0] != "--read-meter-load-profile")
            {
                throw new ArgumentException("Unexpected command string.");  
            }

            try
            {
                Dictionary<string, string> arguments = CommandCommon.ParseArguments(data);
                // Address is required: without it the lookup throws KeyNotFoundException, rethrown
                // below as ArgumentException. From and To stay empty strings when absent.
                this.deviceAddress = arguments["Address"];
                if(arguments.ContainsKey("From"))
                    from = arguments["From"];
                if (arguments.ContainsKey("To"))
                    to = arguments["To"];
            }
            catch (System.IndexOutOfRangeException)
            {
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException("Not all parameters are specified.");
            }
        }

        public override string[] ToSUTMessages()
        {
            // From and To are inserted unchecked: From "A" and To "B" give "P.01(A;B)", and with
            // neither present the body is "P.01(;)". getBCC covers "R5" through ETX.
            string command = "R5" +
                STX + "P.01(" + from + ";" + to + ")" + ETX;
            return new string[] { SOH + command + command.getBCC() };
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }

        public override Answer ExpectedAnswer
        {
            get { throw new NotImplementedException(); }
        }

        public override string DeviceAddress
        {
            get
            {
                return this.deviceAddress;
            }
        }

        public override string AcknowledgementData
        {
            get
            {
                return "051";
            }
        }

        public override int ReadIntervalCoeff
        {
            get { return 10; }
        }
    }
}
