namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The reply of the device fits no answer of the command.
    /// </summary>
    public sealed class InvalidCommandAnswerErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString">reply of the device</param>
        public InvalidCommandAnswerErrorAnswer(string answerString)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "Invalid answer to the command."),
                AnswerFormats.CreateParamString("Answer", AnswerFormats.FormatAnswerString(answerString)));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
