/*
 * Sends caller-supplied text as one message. The constructor keeps the parsed "Command" argument,
 * and ToSUTMessages returns it after AnswerFormats.UnFormatAnswerString, with no SOH/STX/ETX
 * framing or getBCC added here.
 */
using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Класс реализации сырой команды.
    /// </summary>
    internal class RawCommand : Command
    {
        #region Properties

        private string _command;

        #endregion

        #region Constructor

        public RawCommand(List<string> commandData)
        {
            // Unlike ConfigureCommand and ReadMeterLoadProfileCommand, no check is made on the
            // first list element. A missing "Command" key becomes "Not all parameters are
            // specified.", and an IndexOutOfRangeException becomes "Value for parameter is not
            // specified.".
            try
            {
                Dictionary<string, string> parseResult = CommandCommon.ParseArguments(commandData);
                _command = parseResult["Command"];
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

        #endregion

        #region Command members

        public override string[] ToSUTMessages()
        {
            return new string[]{AnswerFormats.UnFormatAnswerString(_command)};
        }

        public override Answer ExpectedAnswer
        {
            get { throw new NotImplementedException(); }
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
