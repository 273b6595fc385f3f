/*
 * When executed, passes the single argument "--reset-status-word" to Runner.Instance.Execute.
 * Everything else about the command comes from ModelCommandBase.
 */
using CommunicationUnit;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;


namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ResetStatusCommand : ModelCommandBase
    {
        protected override void Execute()
        {
            Runner.Instance.Execute(new[] { "--reset-status-word" });
        }
    }
}
