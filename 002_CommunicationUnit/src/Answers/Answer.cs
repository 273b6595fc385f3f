using System;
using System.Collections.Generic;
using System.Xml;

namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Base of every answer the CU hands back for a command.
    /// </summary>
    public abstract class Answer
    {
        /// <summary>
        /// Start of the command, as formatted by the Runner.
        /// </summary>
        protected string timestamp1;

        /// <summary>
        /// End of the command, as formatted by the Runner.
        /// </summary>
        protected string timestamp2;

        /// <summary>
        /// Start of the command.
        /// </summary>
        public string Timestamp1
        {
            get { return timestamp1; }
            set { timestamp1 = value; }
        }

        /// <summary>
        /// End of the command.
        /// </summary>
        public string Timestamp2
        {
            get { return timestamp2; }
            set { timestamp2 = value; }
        }

        /// <summary>
        /// Builds the text that is written out for this answer.
        /// </summary>
        public abstract string ToOutMessage();

        /// <summary>
        /// Returns the values of the answer by name, e.g. those a write command of the same class
        /// takes; none by default.
        /// </summary>
        public virtual Dictionary<string, string> GetProperties()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the AnswerInfo attribute of the answer's type, or null if it has none.
        /// </summary>
        internal virtual AnswerInfoAttribute GetClassInfo()
        {
            return (AnswerInfoAttribute)Attribute.GetCustomAttribute(GetType(), typeof(AnswerInfoAttribute));
        }

        /// <summary>
        /// Writes the answer as a class element of a configuration, with one property element per
        /// property, in the form that Runner.Execute(XmlDocument) runs as a command.
        /// </summary>
        /// <param name="writer">writer</param>
        public void WriteXml(XmlTextWriter writer)
        {
            AnswerInfoAttribute info = GetClassInfo();

            writer.WriteStartElement("class");
            writer.WriteAttributeString("command", info.CommandName);
            writer.WriteAttributeString("name", info.ClassNo);
            foreach (KeyValuePair<string, string> property in GetProperties())
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("name", property.Key);
                writer.WriteString(property.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
