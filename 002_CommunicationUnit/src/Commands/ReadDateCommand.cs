/*
 * Produces one frame: SOH + ("R5" + STX + "0.9.2()" + ETX) + getBCC(). It uses the "R5" prefix, as
 * ReadMeterLoadProfileCommand does, instead of the "R3" of the other fixed reads here.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение даты.
    /// </summary>
    internal class ReadDateCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R5"
                + STX
                + "0.9.2()"
                + ETX;

            // getBCC covers "R5" through ETX but not SOH.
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
