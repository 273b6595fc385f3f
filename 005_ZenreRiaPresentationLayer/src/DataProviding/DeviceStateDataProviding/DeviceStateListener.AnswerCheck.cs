#region Using Directives

using System;
using CommunicationUnit.Answers;

#endregion

namespace ZenreRia.PresentationLayer.DataProviding.DeviceStateDataProviding
{
    internal sealed partial class DeviceStateListener
    {
        #region Public methods

        /// <summary>
        /// Checks an answer that a command got outside the poll: a failed connection or a missing
        /// reply drives the state to disabled, as a failed poll does.
        /// </summary>
        public void AnswerCheker(Answer answer)
        {
            if (this._deviceEnabled && (answer is EstablishConnectionErrorAnswer || answer is NoRequestAnswerErrorAnswer))
            {
                this._deviceEnabled = false;
                this._mainThreadDispatcher.Invoke(new Action(OnDeviceDisabled));
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Runs on the view thread: tells the subscribers the current version again, so the
        /// settings tree is built for it.
        /// </summary>
        private void UpdateVersionOfSettingTree()
        {
            if (this._deviceEnabled)
            {
                this.OnDeviceEnabled(this._version);
            }
        }
        #endregion
    }
}
