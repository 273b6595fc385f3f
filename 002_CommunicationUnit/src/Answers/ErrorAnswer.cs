using System.Text.RegularExpressions;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// The device answered the command with an error.
    /// </summary>
    public sealed class ErrorAnswer : FailureAnswer
    {
        /// <summary>
        /// STX (ERRORnn) ETX BCC
        /// </summary>
        private static readonly Regex format = new Regex(@"^\x02\(ERROR(\d{2})\)\x03(.|\n)$");

        /// <summary>
        /// format
        /// </summary>
        public static Regex Format
        {
            get { return format; }
        }

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="answerString">reply of the device</param>
        public ErrorAnswer(string answerString)
            : base(
                AnswerFormats.CreateParamString("Error", "The device reported an error."),
                AnswerFormats.CreateParamString("ErrorCode", format.Match(answerString).Groups[1].Value))
        {
        }
    }
}
