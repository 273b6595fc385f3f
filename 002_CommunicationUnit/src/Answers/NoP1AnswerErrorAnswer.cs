using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the password (P1).
    /// </summary>
    public sealed class NoP1AnswerErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public NoP1AnswerErrorAnswer(List<string> log)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "The device did not answer the password."),
                AnswerFormats.CreateParamString("Log", "\n" + string.Join("\n", log)));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
