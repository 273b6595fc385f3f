/*
 * Builds one W1 frame carrying P01()(password), with the password read from Settings.Default each
 * time ToSUTMessages runs. A value saved by ConfigureCommand.changeConfigValue earlier in the same
 * process is therefore used.
 */
using CommunicationUnit.Answers;
using CommunicationUnit.Properties;

namespace CommunicationUnit.Commands
{
    internal class ParameterTransferCommand : Command
    {
        #region Command members
        public override string[] ToSUTMessages()
        {
            string command = "W1"
                + STX
                + "P01()(" + Settings.Default.Password + ")"
                + ETX;

            return new string[] { SOH + command + command.getBCC() };
        }

        public override Answer ExpectedAnswer
        {
            get { throw new System.NotImplementedException(); }
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
