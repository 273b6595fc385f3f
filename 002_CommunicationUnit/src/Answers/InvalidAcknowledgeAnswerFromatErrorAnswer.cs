using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The answer to the acknowledgement is no password request (P0).
    /// </summary>
    public sealed class InvalidAcknowledgeAnswerFromatErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public InvalidAcknowledgeAnswerFromatErrorAnswer(List<string> log)
            : base(
                AnswerFormats.CreateParamString("Error", "Invalid format of the answer to the acknowledgement."),
                LogParameter(log))
        {
        }
    }
}
