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
                + "\u0002"
                + "S70()"
                + "\u0003";

            return new string[] { "\u0001" + command + command.getBCC() };
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
