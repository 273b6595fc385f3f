using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The answer to the acknowledgement is no password request (P0).
    /// </summary>
    public sealed class InvalidAcknowledgeAnswerFromatErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public InvalidAcknowledgeAnswerFromatErrorAnswer(List<string> log)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "Invalid format of the answer to the acknowledgement."),
                AnswerFormats.CreateParamString("Log", "\n" + string.Join("\n", log)));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
