/*
 * Action connects the Communicator passed as obj and returns the Answer from its Connect call. Any
 * exception from Connect becomes an EstablishConnectionErrorAnswer, and a null or non-Communicator
 * obj yields null.
 */
using System;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal class ConnectCommand : ActionCommand
    {
        public override Answer Action(object obj)
        {
            Communicator communicator = obj as Communicator;
            try
            {
                if(communicator != null)
                {
                    return communicator.Connect();
                }
            }
            catch (Exception commandException)
            {
                return new EstablishConnectionErrorAnswer(commandException);
            }
            return null;
        }
    }
}
