using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Builds the frame that sets the device parameters back to factory settings. The code names no
    /// frame for it: it is sent as the parameter action P02, next to the parameter transfer P01 of
    /// ParameterTransferCommand, in the same W1 form with the password.
    /// </summary>
    class ResetParametersCommand : Command
    {
        public override string[] ToSUTMessages()
        {
            string text = "W1" + STX + "P02()(" + Settings.Default.Password + ")" + ETX;
            return new[] { SOH + text + text.getBCC() };
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }
    }
}
