using System.Collections.Generic;
using CommunicationUnit.Answers;

namespace ZenreRia.PresentationLayer.Commands
{
    /// <summary>
    /// Provides data to event notifications notifying on data receive from device
    /// </summary>
    public class AnswerReceivedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The list is stored as passed in, so later changes to it by the raiser are seen by
        /// handlers.
        /// </summary>
        public AnswerReceivedEventArgs(List<Answer> deviceAnswers)
        {
            this.DeviceAnswers = deviceAnswers;
        }

        public List<Answer> DeviceAnswers { get; private set; }
    }
}
