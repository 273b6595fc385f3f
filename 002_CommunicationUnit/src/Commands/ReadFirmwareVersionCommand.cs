/*
 * Produces one frame: SOH + ("R3" + STX + "S63()" + ETX) + getBCC() of the bracketed text; no
 * arguments are taken.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение версии прошивки.
    /// </summary>
    internal class ReadFirmwareVersionCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R3"
                + STX
                + "S63()"
                + ETX;

            // No fields or settings are read, so every call yields the same frame.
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
