using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not accept the password (P1), or refused the command with NAK.
    /// </summary>
    public sealed class InvalidP1AnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public InvalidP1AnswerErrorAnswer(List<string> log)
            : base(
                AnswerFormats.CreateParamString("Error", "The password or the command was refused."),
                LogParameter(log))
        {
        }
    }
}
