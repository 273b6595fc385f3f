/*
 * Base for commands whose work happens in Action(obj), which returns an Answer directly; the
 * subclasses shown either expect obj to be a Communicator or ignore it.
 */
using System;
using CommunicationUnit.Answers;

namespace CommunicationUnit.Commands
{
    internal abstract class ActionCommand : Command
    {
        public abstract Answer Action(object obj);

        public override string[] ToSUTMessages()
        {
            throw new NotImplementedException();
        }

        public override void Init(System.Collections.Generic.List<Answer> answers)
        {
            throw new NotImplementedException();
        }

        public override Answer ExpectedAnswer
        {
            get { throw new NotImplementedException(); }
        }
    }
}
