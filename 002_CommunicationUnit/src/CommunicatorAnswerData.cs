namespace CommunicationUnit
{
    using System;
    using CommunicationUnit.Answers;

    /// <summary>
    /// Communicator answer data.
    /// </summary>
    internal struct CommunicatorAnswerData
    {
        /// <summary>
        /// Command Answer.
        /// </summary>
        private Answer answer;

        /// <summary>
        /// Communication timestamp start.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Communication timestamp end.
        /// </summary>
        private DateTime endTime;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommunicatorAnswerData( Answer answer, DateTime startTime, DateTime endTime )
        {
            this.answer = answer;
            this.startTime = startTime;
            this.endTime = endTime;
        }

        /// <summary>
        /// Gets command answer.
        /// </summary>
        public Answer Answer
        {
            get { return this.answer; }
        }

        /// <summary>
        /// Gets timestamp start.
        /// </summary>
        public DateTime StartTime
        {
            get { return this.startTime; }
        }

        /// <summary>
        /// Gets timestamp finish.
        /// </summary>
        public DateTime EndTime
        {
            get { return this.endTime; }
        }
    }
}
