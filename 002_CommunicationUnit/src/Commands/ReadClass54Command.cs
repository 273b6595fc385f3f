/*
 * Produces one frame: SOH + ("R3" + STX + "C5400000000()" + ETX) + getBCC() of the bracketed text;
 * no arguments are taken.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение архивного класса 54
    /// </summary>
    internal class ReadClass54Command : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R3"
                + STX
                + "C5400000000()"
                + ETX;

            // The body follows the class-read pattern shared with ReadClass6xCommand: "C",
            // two-digit class number, eight zeros, "()".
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
