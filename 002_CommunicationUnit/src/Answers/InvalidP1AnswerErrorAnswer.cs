using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not accept the password (P1), or refused the command with NAK.
    /// </summary>
    public sealed class InvalidP1AnswerErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="log">the exchange of the command so far, one message a line</param>
        public InvalidP1AnswerErrorAnswer(List<string> log)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "The password or the command was refused."),
                AnswerFormats.CreateParamString("Log", "\n" + string.Join("\n", log)));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
