/*
 * ErrorCommand is an empty abstract base. InvalidInputErrorCommand builds an
 * IncorrectInputErrorAnswer for the rejected command text once, in its constructor, and hands that
 * same instance out through ExpectedAnswer.
 */
using System.Collections.Generic;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal abstract class ErrorCommand : Command
    {
    }

    internal class InvalidInputErrorCommand : ErrorCommand
    {
        private readonly string _commandString;
        /// <summary>
        /// Created once per command, so repeated ExpectedAnswer reads return the same object.
        /// </summary>
        private readonly Answer _defaultAnswer;

        public InvalidInputErrorCommand(string commandString, string message)
        {
            _commandString = commandString;
            _defaultAnswer = new IncorrectInputErrorAnswer(commandString, message);
        }

        /// <summary>
        /// Builds the answer from the command text alone, without an explanatory message.
        /// </summary>
        public InvalidInputErrorCommand(string commandString)
        {
            _commandString = commandString;
            _defaultAnswer = new IncorrectInputErrorAnswer(commandString);
        }

        public override string[] ToSUTMessages()
        {
            throw new System.NotImplementedException();
        }

        public override Answer ExpectedAnswer
        {
            get
            {
                return _defaultAnswer;
            }
        }

        public override void Init(List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
    }
}
