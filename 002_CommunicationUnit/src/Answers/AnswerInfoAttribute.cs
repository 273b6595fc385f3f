using System;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Names the protocol command, the CU command and the class number that an answer belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnswerInfoAttribute : Attribute
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="protoCmd">protocol command, e.g. "W1"</param>
        /// <param name="commandName">CU command, e.g. "write-class-79"</param>
        /// <param name="classNo">class number, e.g. "79"</param>
        public AnswerInfoAttribute(string protoCmd, string commandName, string classNo)
        {
            ProtoCmd = protoCmd;
            CommandName = commandName;
            ClassNo = classNo;
        }

        /// <summary>
        /// Protocol command.
        /// </summary>
        public string ProtoCmd { get; private set; }

        /// <summary>
        /// CU command.
        /// </summary>
        public string CommandName { get; private set; }

        /// <summary>
        /// Class number.
        /// </summary>
        public string ClassNo { get; private set; }
    }
}
