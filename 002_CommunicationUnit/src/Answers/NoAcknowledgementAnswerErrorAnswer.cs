using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the acknowledgement with the password request (P0).
    /// </summary>
    public sealed class NoAcknowledgementAnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public NoAcknowledgementAnswerErrorAnswer(List<string> log)
            : base(
                AnswerFormats.CreateParamString("Error", "The device did not answer the acknowledgement."),
                LogParameter(log))
        {
        }
    }
}
