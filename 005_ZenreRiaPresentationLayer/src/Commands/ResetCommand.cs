/*
 * Sends the remote-reset command to the runner and discards the answers.
 */
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ResetCommand : ModelCommandBase
    {
        protected override void Execute()
        {
            Runner.Instance.Execute(new[] { "--remote-reset" });
        }
    }
}
