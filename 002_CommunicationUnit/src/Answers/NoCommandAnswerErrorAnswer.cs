namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the command.
    /// </summary>
    public sealed class NoCommandAnswerErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        public NoCommandAnswerErrorAnswer()
            : base(AnswerFormats.CreateParamString("Error", "The device did not answer the command."))
        {
        }
    }
}
