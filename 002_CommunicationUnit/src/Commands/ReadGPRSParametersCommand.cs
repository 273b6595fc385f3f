/*
 * Produces one frame: SOH + ("R3" + STX + "S96(12)" + ETX) + getBCC() of the bracketed text; no
 * arguments are taken.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение параметров GPRS.
    /// </summary>
    internal class ReadGPRSParametersCommand : Command
    {
        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            string command = "R3"
                + STX
                + "S96(12)"
                + ETX;

            // getBCC's input is command, from "R3" through ETX; SOH is added afterwards.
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
