using System;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The connection to the device could not be established.
    /// </summary>
    public sealed class EstablishConnectionErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="exception">why it failed</param>
        public EstablishConnectionErrorAnswer(Exception exception)
            : base(
                AnswerFormats.CreateParamString("Error", "The connection could not be established."),
                AnswerFormats.CreateParamString("Message", exception.Message))
        {
        }
    }
}
