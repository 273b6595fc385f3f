/*
 * Action ignores obj and reports the Connected state of the shared Communicator.Instance, wrapped
 * in an IsConnectedCommandAnswer.
 */
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal class IsConnectedCommand : ActionCommand
    {
        #region Command members
        public override Answer Action(object obj)
        {
            return new IsConnectedCommandAnswer(Communicator.Instance.Connected);
        }        
        #endregion
    }
}
