using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение времени.
    /// </summary>
    internal class ReadTimeCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // Same frame as ReadDateCommand with the time identifier 0.9.1 of ReadTimeAnswer.
            string command = "R5"
                + STX
                + "0.9.1()"
                + ETX;

            return new string[] { SOH + command + command.getBCC() };
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
