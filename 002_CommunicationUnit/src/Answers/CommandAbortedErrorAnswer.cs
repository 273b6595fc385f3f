namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The command was aborted.
    /// </summary>
    public sealed class CommandAbortedErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="receivedData">what the device had sent until then</param>
        public CommandAbortedErrorAnswer(string receivedData = "")
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "The command was aborted."),
                AnswerFormats.CreateParamString("ReceivedData", AnswerFormats.FormatAnswerString(receivedData)));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
