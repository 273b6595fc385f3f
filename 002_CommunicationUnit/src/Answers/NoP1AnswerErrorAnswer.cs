using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the password (P1).
    /// </summary>
    public sealed class NoP1AnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public NoP1AnswerErrorAnswer(List<string> log)
            : base(
                AnswerFormats.CreateParamString("Error", "The device did not answer the password."),
                LogParameter(log))
        {
        }
    }
}
