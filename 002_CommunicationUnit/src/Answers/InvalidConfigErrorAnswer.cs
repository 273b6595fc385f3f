namespace CommunicationUnit.Answers
{
    /// <summary>
    /// A setting has a value that cannot be used.
    /// </summary>
    public sealed class InvalidConfigErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="name">name of the setting</param>
        /// <param name="value">its value</param>
        public InvalidConfigErrorAnswer(string name, string value)
            : base(
                AnswerFormats.CreateParamString("Error", "Invalid setting."),
                AnswerFormats.CreateParamString("Parameter", name),
                AnswerFormats.CreateParamString("Value", value))
        {
        }
    }
}
