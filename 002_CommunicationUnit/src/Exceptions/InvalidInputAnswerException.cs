namespace CommunicationUnit.Exceptions
{
    using System;

    /// <summary>
    /// Will throw when processor returned invalid input answer 
    /// </summary>
    internal class InvalidInputAnswerException : Exception
    {
        /// <summary>
        /// Initializes new instance of class
        /// </summary>
        /// <param name="expectedClass">Expected class</param>
        public InvalidInputAnswerException(Type expectedClass)
            : base(string.Format("Answer of type {0} was expected", expectedClass.Name))
        { }
    }
}
