using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение слова состояния.
    /// </summary>
    internal class ReadStatusWordCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // Reads S70, the identifier of ReadStatusWordAnswer, with an empty argument like S63().
            string command = "R3"
                + STX
                + "S70()"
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
