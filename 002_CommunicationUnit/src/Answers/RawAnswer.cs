namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The reply to a raw command, taken as it came.
    /// </summary>
    public sealed class RawAnswer : Answer
    {
        /// <summary>
        /// the data
        /// </summary>
        private string data;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString">reply of the device</param>
        public RawAnswer(string answerString)
        {
            data = answerString;
        }

        /// <summary>
        /// The reply as it came.
        /// </summary>
        public string Data
        {
            get { return data; }
        }

        /// <summary>
        /// The control characters are written by name, as the raw command takes them.
        /// </summary>
        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Answer", AnswerFormats.FormatAnswerString(data)));
            return AnswerFormats.CreateAnswer(true, parameterString, timestamp1, timestamp2);
        }
    }
}
