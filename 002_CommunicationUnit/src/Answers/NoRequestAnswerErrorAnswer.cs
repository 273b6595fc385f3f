using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the request (identification).
    /// </summary>
    public sealed class NoRequestAnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public NoRequestAnswerErrorAnswer(List<string> log)
            : base(
                AnswerFormats.CreateParamString("Error", "The device did not answer the request."),
                LogParameter(log))
        {
        }
    }
}
