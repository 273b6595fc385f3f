using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Reads the register readout of the addressed meter. The acknowledgement selects data readout
    /// mode (mode character "0"), in which the meter sends STX data "!" CR LF ETX BCC on its own,
    /// the frame ReadMeterRegisterAnswer matches; so no password is exchanged and nothing is sent
    /// after the acknowledgement.
    /// </summary>
    internal class ReadMeterRegisterCommand : Command
    {
        private string deviceAddress = string.Empty;
        /// <summary>
        /// Default: the baud rate character of the load profile reading ("051") in readout mode.
        /// </summary>
        private string acknowledgementData = "050";

        public ReadMeterRegisterCommand(List<string> data)
        {
            if (data[0] != "--read-meter-register")
            {
                throw new ArgumentException("Unexpected command string.");
            }

            try
            {
                Dictionary<string, string> arguments = CommandCommon.ParseArguments(data);
                // Address is required, AckData optional.
                this.deviceAddress = arguments["Address"];
                if (arguments.ContainsKey("AckData"))
                    acknowledgementData = arguments["AckData"];
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("Value for parameter is not specified.");
            }
            catch (KeyNotFoundException)
            {
                throw new ArgumentException("Not all parameters are specified.");
            }

            SkipAuthorization = true;
        }

        /// <summary>
        /// An empty message: the readout follows the acknowledgement without a request.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            return new string[] { string.Empty };
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }

        public override string DeviceAddress
        {
            get { return this.deviceAddress; }
        }

        public override string AcknowledgementData
        {
            get { return this.acknowledgementData; }
        }

        /// <summary>
        /// A whole readout is awaited, as for the load profile.
        /// </summary>
        public override int ReadIntervalCoeff
        {
            get { return 10; }
        }
    }
}
