using System.Collections.Generic;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Base of the answers that report a failed command: their parameter lines are fixed when the
    /// answer is made.
    /// </summary>
    public abstract class FailureAnswer : Answer
    {
        /// <summary>
        /// the parameter lines of the answer
        /// </summary>
        private readonly string parameters;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="parameterLines">parameter lines, as made by AnswerFormats.CreateParamString</param>
        protected FailureAnswer(params string[] parameterLines)
        {
            parameters = AnswerFormats.CreateParamsString(parameterLines);
        }

        /// <summary>
        /// The parameter line of the exchange of the command so far, one message a line.
        /// </summary>
        protected static string LogParameter(List<string> log)
        {
            return AnswerFormats.CreateParamString("Log", "\n" + string.Join("\n", log));
        }

        public override string ToOutMessage()
        {
            return AnswerFormats.CreateAnswer(false, parameters, timestamp1, timestamp2);
        }
    }
}
