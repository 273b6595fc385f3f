using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Builds the frame that clears the status word: it writes S70, the identifier of
    /// ReadStatusWordAnswer, with its 16 digits all '0', in the W1 form of WritePinCommand.
    /// </summary>
    class ResetStatusWordCommand : Command
    {
        public override string[] ToSUTMessages()
        {
            string text = "W1" + STX + "S70(0000000000000000)(" + Settings.Default.Password + ")" + ETX;
            return new[] { SOH + text + text.getBCC() };
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }
    }
}
