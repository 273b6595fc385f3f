namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The command was aborted.
    /// </summary>
    public sealed class CommandAbortedErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="receivedData">what the device had sent until then</param>
        public CommandAbortedErrorAnswer(string receivedData = "")
            : base(
                AnswerFormats.CreateParamString("Error", "The command was aborted."),
                AnswerFormats.CreateParamString("ReceivedData", AnswerFormats.FormatAnswerString(receivedData)))
        {
        }
    }
}
