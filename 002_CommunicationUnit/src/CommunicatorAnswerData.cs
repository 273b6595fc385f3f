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
        /// Communication timestamp end.
        /// </summary>
        private DateTime timestamp1End;

        /// <summary>
        /// Communication timestamp start.
        /// </summary>
        private DateTime timestamp2Start;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommunicatorAnswerData( Answer answer, DateTime timestamp1End, DateTime timestamp2Start )
        {
            // Send passes the start time first and the end time second, so timestamp1End holds the
            // start and timestamp2Start the end despite their names.
            this.answer = answer;
            this.timestamp1End = timestamp1End;
            this.timestamp2Start = timestamp2Start;
        }

        /// <summary>
        /// Gets command answer.
        /// </summary>
        public Answer Answer
        {
            get { return this.answer; }
        }

        /// <summary>
        /// Gets timestamp1 start.
        /// </summary>
        public DateTime Timestamp1End
        {
            get { return this.timestamp1End; }
        }

        /// <summary>
        /// Gets timestamp1 finish.
        /// </summary>
        public DateTime Timestamp2Start
        {
            get { return this.timestamp2Start; }
        }
    }
}
