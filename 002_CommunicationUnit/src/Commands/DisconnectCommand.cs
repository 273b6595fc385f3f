/*
 * Action disconnects the Communicator passed as obj and reports OkAnswer. A null or
 * non-Communicator obj returns null, and exceptions from Disconnect propagate.
 */
using System;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal class DisconnectCommand : ActionCommand
    {
        public override Answer Action(object obj)
        {
            Communicator communicator = obj as Communicator;
            if (communicator != null)
            {
                communicator.Disconnect();
                return new OkAnswer();
            }
            return null;        
        }
    }
}
