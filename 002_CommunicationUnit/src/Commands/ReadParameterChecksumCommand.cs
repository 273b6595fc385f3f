using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение контрольной суммы параметров.
    /// </summary>
    internal class ReadParameterChecksumCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // Reads S61, the identifier of ReadParameterChecksumAnswer, with an empty argument like S63().
            string command = "R3"
                + STX
                + "S61()"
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
