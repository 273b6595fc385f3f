namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The command was done: the device acknowledged it (ACK), or the CU did it itself.
    /// </summary>
    public sealed class OkAnswer : Answer
    {
        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(true, string.Empty, timestamp1, timestamp2);
        }
    }
}
