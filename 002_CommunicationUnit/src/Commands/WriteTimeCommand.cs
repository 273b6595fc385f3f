/*
 * Turns a "--write-time" argument list into a single device write request. The constructor checks
 * and splits an "hh:mm:ss"-shaped value, and ToSUTMessages frames it with the configured password.
 * Unlike the date command, it appends no parameter transfer messages.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    class WriteTimeCommand : Command
    {
        string hour;
        string minute;
        string second;

        public WriteTimeCommand(List<string> data)
        {
            // Argument lists meant for another command are rejected before any parsing.
            if (data[0] != "--write-time")
            {
                throw new ArgumentException("Unexpected command string.");
            }

            try
            {
                var parameters = CommandCommon.ParseArguments(data);

                // CheckInputData must parse as a boolean, and any other text raises
                // InvalidConfigException.
                bool check;
                if (!bool.TryParse(Settings.Default.CheckInputData, out check))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                var value = parameters["Time"];
                var regex = new Regex(@"^(\d{2})\:(\d{2})\:(\d{2})$");
                // With checking off, a value that misses the pattern is not rejected.
                if (!regex.IsMatch(value))
                {
                    if (check)
                    {
                        throw new ArgumentException("Invalid time format.");
                    }
                }
                var match = regex.Match(value);
                // Groups go in order to hour, minute, second, so "08:05:30" gives "08", "05" and
                // "30".
                hour = match.Groups[1].Value;
                minute = match.Groups[2].Value;
                second = match.Groups[3].Value;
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
            // The leading "0" makes that example "0080530" inside the "0.9.1(...)" field.
            string time = "0" + hour + minute + second;
            string text = "W5" + STX + "0.9.1(" + time + ")(" + Settings.Default.Password + ")" + ETX;
            // getBCC is applied to text only, so SOH stays outside the checksum.
            return new[] { SOH + text + text.getBCC() };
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
