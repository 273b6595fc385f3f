/*
 * Turns a "--write-date" argument list into a device write request. The constructor checks and
 * splits a "dd.dd.dd" value, and ToSUTMessages frames it with the configured password, then
 * appends the ParameterTransferCommand messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    class WriteDateCommand : Command
    {
        string year;
        string month;
        string day;

        public WriteDateCommand(List<string> data)
        {
            if (data[0] != "--write-date")
            {
                throw new ArgumentException("Unexpected command string.");
            }

            try
            {
                var parameters = CommandCommon.ParseArguments(data);

                bool check;
                // CheckInputData must parse as a boolean on every call, even when the date is well
                // formed.
                if (!bool.TryParse(Settings.Default.CheckInputData, out check))
                {
                    throw new InvalidConfigException("CheckInputData", Settings.Default.CheckInputData);
                }

                var value = parameters["Date"];
                var regex = new Regex(@"^(\d{2})\.(\d{2})\.(\d{2})$");
                // When checking is off, a value that misses the pattern is not rejected.
                if (!regex.IsMatch(value))
                {
                    if (check)
                    {
                        throw new ArgumentException("Invalid date format.");
                    }
                }
                var match = regex.Match(value);
                // Groups go in order to year, month, day, so "25.12.31" gives "25", "12" and "31".
                year = match.Groups[1].Value;
                month = match.Groups[2].Value;
                day = match.Groups[3].Value;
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
            // The leading "0" makes that example "0251231" inside the "0.9.2(...)" field.
            string date = "0" + year + month + day;
            string text = "W5" + STX + "0.9.2(" + date + ")(" + Settings.Default.Password + ")" + ETX;
            // The checksum from getBCC covers text but not SOH, and the write frame is sent before
            // the parameter transfer messages.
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
