/*
 * Produces one request frame: SOH + ("R3" + STX + "S96(14)" + ETX) + getBCC() of the bracketed
 * text. ReadDipStatusCommand and ReadGPRSParametersCommand use the same "S96(...)" form with other
 * numbers.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение версии загрузчика.
    /// </summary>
    internal class ReadBooterVersionCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R3"
                + STX
                + "S96(14)"
                + ETX;

            // SOH is prepended after getBCC runs, so it lies outside getBCC's input.
            return new string[] { SOH + command + command.getBCC() };
        }

        public override Answer ExpectedAnswer
        {
            get { throw new System.NotImplementedException(); }
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
