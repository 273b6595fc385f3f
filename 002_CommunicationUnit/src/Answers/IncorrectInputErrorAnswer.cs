namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The command line could not be turned into a command.
    /// </summary>
    public sealed class IncorrectInputErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="commandString">the command line</param>
        /// <param name="message">what is wrong with it</param>
        public IncorrectInputErrorAnswer(string commandString, string message = "Incorrect input.")
            : base(
                AnswerFormats.CreateParamString("Error", message),
                AnswerFormats.CreateParamString("Command", commandString))
        {
        }
    }
}
