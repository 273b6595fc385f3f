using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение уникального серийного номера.
    /// </summary>
    internal class ReadUniqueSerialNumberCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // Reads S96 with the argument 20 that ReadUniqueSerialNumberAnswer echoes, as the DIP
            // status read sends S96(15).
            string command = "R3"
                + STX
                + "S96(20)"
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
