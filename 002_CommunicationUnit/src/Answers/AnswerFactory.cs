using System;
using System.Collections.Generic;
using CommunicationUnit.Commands;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Turns the reply of the device into its answer. A reply is classified by its exact framing:
    /// NAK or ACK alone, an STX (ERRORnn) ETX frame, the identifier and field widths of the read
    /// answers, and, only when the issuing command is given, the block layout of the class answers.
    /// </summary>
    internal sealed class AnswerFactory
    {
        /// <summary>
        /// Acknowledge, the whole reply of an accepted write.
        /// </summary>
        private const string ACK = "\u0006";

        /// <summary>
        /// Negative acknowledge, the whole reply when the device refuses the command.
        /// </summary>
        private const string NAK = "\u0015";

        /// <summary>
        /// the answer
        /// </summary>
        private readonly Answer answer;

        /// <summary>
        /// Classifies a reply without knowing the command; class replies are then not recognised.
        /// </summary>
        /// <param name="reply">reply of the device</param>
        public AnswerFactory(string reply)
            : this(reply, null)
        {
        }

        /// <summary>
        /// Classifies the reply to the given command.
        /// </summary>
        /// <param name="reply">reply of the device</param>
        /// <param name="command">the command the reply answers, or null</param>
        public AnswerFactory(string reply, Command command)
        {
            answer = create(reply, command);
        }

        /// <summary>
        /// The answer built from the reply.
        /// </summary>
        public Answer Answer
        {
            get { return answer; }
        }

        private static Answer create(string reply, Command command)
        {
            // A raw command takes whatever came back, without any check.
            if (command is RawCommand)
            {
                return new RawAnswer(reply);
            }
            if (reply == NAK)
            {
                return new InvalidP1AnswerErrorAnswer(new List<string> { AnswerFormats.FormatAnswerString(reply) });
            }
            if (reply == ACK)
            {
                return new OkAnswer();
            }
            if (ErrorAnswer.Format.IsMatch(reply))
            {
                return new ErrorAnswer(reply);
            }

            Answer commandAnswer = createCommandAnswer(reply, command);
            if (commandAnswer != null)
            {
                return commandAnswer;
            }

            if (ReadTimeAnswer.Format.IsMatch(reply))
            {
                return new ReadTimeAnswer(reply);
            }
            if (ReadDateAnswer.Format.IsMatch(reply))
            {
                return new ReadDateAnswer(reply);
            }
            if (ReadStatusWordAnswer.Format.IsMatch(reply))
            {
                return new ReadStatusWordAnswer(reply);
            }
            if (ReadParameterChecksumAnswer.Format.IsMatch(reply))
            {
                return new ReadParameterChecksumAnswer(reply);
            }
            if (ReadFirmwareVersionAnswer.Format.IsMatch(reply))
            {
                return new ReadFirmwareVersionAnswer(reply);
            }
            if (ReadGSMFirmwareVersionAnswer.Format.IsMatch(reply))
            {
                return new ReadGSMFirmwareVersionAnswer(reply);
            }
            if (ReadGSMParametersAnswer.Format.IsMatch(reply))
            {
                return new ReadGSMParametersAnswer(reply);
            }
            if (ReadBooterVersionAnswer.Format.IsMatch(reply))
            {
                return new ReadBooterVersionAnswer(reply);
            }
            if (ReadDipStatusAnswer.Format.IsMatch(reply))
            {
                return new ReadDipStatusAnswer(reply);
            }
            if (ReadGPRSParametersAnswer.Format.IsMatch(reply))
            {
                return new ReadGPRSParametersAnswer(reply);
            }
            if (ReadUniqueSerialNumberAnswer.Format.IsMatch(reply) || ReadUniqueSerialNumberAnswer.AltFormat.IsMatch(reply))
            {
                return new ReadUniqueSerialNumberAnswer(reply);
            }

            return new InvalidCommandAnswerErrorAnswer(reply);
        }

        /// <summary>
        /// Builds the answers whose reply does not name its content, so that only the command
        /// tells what it is; null if the reply does not fit the command.
        /// </summary>
        private static Answer createCommandAnswer(string reply, Command command)
        {
            if (command is ReadClass54Command && ReadClass54Answer.Format.IsMatch(reply))
            {
                return new ReadClass54Answer(reply);
            }
            if (command is ReadClass6xCommand && ReadClass6xAnswer.Format.IsMatch(reply))
            {
                ReadClass6xAnswer classAnswer = new ReadClass6xAnswer(reply);
                classAnswer.ClassNumber = ((ReadClass6xCommand)command).ClassNum;
                return classAnswer;
            }
            if (command is ReadClass70Command && ReadClass70Answer.Format.IsMatch(reply))
            {
                return new ReadClass70Answer(reply);
            }
            if (command is ReadClass76Command && ReadClass76Answer.Format.IsMatch(reply))
            {
                return new ReadClass76Answer(reply);
            }
            if (command is ReadClass78Command && ReadClass78Answer.Format.IsMatch(reply))
            {
                return new ReadClass78Answer(reply);
            }
            if (command is ReadClass79Command && ReadClass79Answer.Format.IsMatch(reply))
            {
                return new ReadClass79Answer(reply);
            }
            if (command is ReadClass82Command && ReadClass82Answer.Format.IsMatch(reply))
            {
                return new ReadClass82Answer(reply);
            }

            // The meter data is taken by position; a reply too short for that is no meter data.
            try
            {
                if (command is ReadMeterLoadProfileCommand && reply.StartsWith(Command.STX, StringComparison.Ordinal))
                {
                    return new ReadMeterLoadProfileAnswer(reply);
                }
                if (command is ReadMeterRegisterCommand && reply.StartsWith(Command.STX, StringComparison.Ordinal))
                {
                    return new ReadMeterRegisterAnswer(reply);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return null;
        }
    }
}
