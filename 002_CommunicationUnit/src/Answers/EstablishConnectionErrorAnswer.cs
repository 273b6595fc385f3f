using System;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The connection to the device could not be established.
    /// </summary>
    public sealed class EstablishConnectionErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="exception">why it failed</param>
        public EstablishConnectionErrorAnswer(Exception exception)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "The connection could not be established."),
                AnswerFormats.CreateParamString("Message", exception.Message));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
