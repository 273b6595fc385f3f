/*
 * Turns a "--write-pin" argument list into a device write request. The constructor reads and
 * length-checks the PIN, and ToSUTMessages frames it, prefixed with its length, with the
 * configured password, then appends the ParameterTransferCommand messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    class WritePinCommand : Command
    {
        string pin;

        public WritePinCommand(List<string> data)
        {
            // Argument lists meant for another command are rejected before any parsing.
            if (data[0] != "--write-pin")
            {
                throw new ArgumentException("Unexpected command string.");
            }
            try
            {
                var parameters = CommandCommon.ParseArguments(data);

                bool check;
                // An unparsable CheckInputData setting raises InvalidConfigException rather than
                // counting as false.
                if (!bool.TryParse(Settings.Default.CheckInputData, out check))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                pin = parameters["PIN"];
                // With CheckInputData false, a longer PIN passes through unchanged.
                if (pin.Length > 9)
                {
                    if (check)
                    {
                        throw new ArgumentException("Maximum pin length is 9");
                    }
                }
            }
            catch (IndexOutOfRangeException)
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
            // The decimal length comes first, so "1234" becomes "41234", and a 12-character PIN,
            // allowed when checking is off, gets the prefix "12".
            string pinMessage = String.Format("{0}{1}", pin.Length, pin);

            string text = "W1" + STX + "S93(" + pinMessage + ")(" + Settings.Default.Password + ")" + ETX;
            // The checksum is computed over text without SOH.
            return new[] { SOH + text + text.getBCC() }.Concat(new ParameterTransferCommand().ToSUTMessages()).ToArray();

        }

        public override Answer ExpectedAnswer
        {
            get { throw new NotImplementedException(); }
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }
    }
}
