namespace CommunicationUnit.Answers
{
    /// <summary>
    /// A setting has a value that cannot be used.
    /// </summary>
    public sealed class InvalidConfigErrorAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="name">name of the setting</param>
        /// <param name="value">its value</param>
        public InvalidConfigErrorAnswer(string name, string value)
        {
            parameters = AnswerFormats.CreateParamsString(
                AnswerFormats.CreateParamString("Error", "Invalid setting."),
                AnswerFormats.CreateParamString("Parameter", name),
                AnswerFormats.CreateParamString("Value", value));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
