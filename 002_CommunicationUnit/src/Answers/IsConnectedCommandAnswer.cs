namespace CommunicationUnit.Answers
{
    /// <summary>
    /// Tells whether the CU holds an open connection to the device.
    /// </summary>
    public sealed class IsConnectedCommandAnswer : Answer
    {
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="connected">true if connected</param>
        public IsConnectedCommandAnswer(bool connected)
        {
            Connected = connected;
        }

        /// <summary>
        /// Connected
        /// </summary>
        public bool Connected
        {
            get;
            private set;
        }

        public override string ToOutMessage()
        {
            string parameterString = AnswerFormats.CreateParamsString(AnswerFormats.CreateParamString("Connected", Connected.ToString()));
            return AnswerFormats.CreateAnswer(true, parameterString, timestamp1, timestamp2);
        }
    }
}
