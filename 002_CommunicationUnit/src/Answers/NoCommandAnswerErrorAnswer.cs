namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device did not answer the command.
    /// </summary>
    public sealed class NoCommandAnswerErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        public NoCommandAnswerErrorAnswer()
        {
            parameters = AnswerFormats.CreateParamString("Error", "The device did not answer the command.");
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
