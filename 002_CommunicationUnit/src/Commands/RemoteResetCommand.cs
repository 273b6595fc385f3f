using System;
using System.Collections.Generic;
using CommunicationUnit.Answers;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Builds the frame that restarts the device. The code names no frame for it: it is sent as the
    /// parameter action P03, after the parameter transfer P01 of ParameterTransferCommand and the
    /// factory reset P02 of ResetParametersCommand, in the same W1 form with the password.
    /// </summary>
    class RemoteResetCommand : Command
    {
        public override string[] ToSUTMessages()
        {
            string text = "W1" + STX + "P03()(" + Settings.Default.Password + ")" + ETX;
            return new[] { SOH + text + text.getBCC() };
        }

        public override void Init(List<Answer> answers)
        {
            throw new NotImplementedException();
        }
    }
}
