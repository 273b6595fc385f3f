/*
 * Exception that stores a configuration field's name and value, both given to the constructor and
 * exposed read-only through FieldName and FieldValue; no message is passed to the base Exception.
 */
namespace CommunicationUnit.Exceptions
{
    using System;

    internal class InvalidConfigException : Exception
    {
        private string fieldName;
        private string fieldValue;

        public InvalidConfigException(string fieldName, string fieldValue)
        {
            this.fieldName = fieldName;
            this.fieldValue = fieldValue;
        }

        public string FieldName
        {
            get
            {
                return fieldName;
            }
        }

        public string FieldValue
        {
            get
            {
                return fieldValue;
            }
        }
    }
}
