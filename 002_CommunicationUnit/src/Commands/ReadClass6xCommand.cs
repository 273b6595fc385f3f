/*
 * Builds the read request for class "60" or "61", the only two values the constructor accepts. The
 * number is inserted into "C" + class + "00000000()" inside the usual SOH/STX/ETX frame, with
 * getBCC() appended. ClassNum exposes the validated number.
 */
using System;
using CommunicationUnit.Answers;


namespace CommunicationUnit.Commands
{
    /// <summary>
    /// Чтение классов 60 и 61
    /// </summary>
    internal class ReadClass6xCommand : Command
    {
        private readonly string className;

        /// <summary>
        /// Конструктор команды.
        /// </summary>
        /// <param name="className">Номер класса</param>
        public ReadClass6xCommand(string className)
        {
            // Exact string comparison: "60" and "61" pass, while "060", " 60" or null throw
            // ArgumentException.
            if(className != "60" && className != "61")
            {
                throw new ArgumentException("Invalid class");
            }

            this.className = className;
        }

        #region Command members
        /// <summary>
        /// Формирование массива сообщений.
        /// </summary>
        public override string[] ToSUTMessages()
        {
            // For "61" the body becomes "C6100000000()", the same shape as ReadClass70Command's
            // fixed "C7000000000()".
            string command = "R3"
                + STX
                + "C" + className + "00000000()"
                + ETX;

            return new string[] { SOH + command + command.getBCC() };
        }

        public override Answer ExpectedAnswer
        {
            get { throw new System.NotImplementedException(); }
        }

        public string ClassNum
        {
            get
            {
                return className;
            }
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
