/*
 * Produces one frame: SOH + ("R3" + STX + "C7600000000()" + ETX) + getBCC() of the bracketed text;
 * no arguments are taken.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение архивного класса 76.
    /// </summary>
    internal class ReadClass76Command : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R3"
                + STX
                + "C7600000000()"
                + ETX;

            // getBCC is computed before SOH is added, so SOH never enters its input.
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
