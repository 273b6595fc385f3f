namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The reply of the device fits no answer of the command.
    /// </summary>
    public sealed class InvalidCommandAnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString">reply of the device</param>
        public InvalidCommandAnswerErrorAnswer(string answerString)
            : base(
                AnswerFormats.CreateParamString("Error", "Invalid answer to the command."),
                AnswerFormats.CreateParamString("Answer", AnswerFormats.FormatAnswerString(answerString)))
        {
        }
    }
}
