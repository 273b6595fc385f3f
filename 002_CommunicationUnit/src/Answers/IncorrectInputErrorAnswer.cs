namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The command line could not be turned into a command.
    /// </summary>
    public sealed class IncorrectInputErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="commandString">the command line</param>
        /// <param name="message">what is wrong with it</param>
        public IncorrectInputErrorAnswer(string commandString, string message = "Incorrect input.")
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", message),
                AnswerFormats.CreateParamString("Command", commandString));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
