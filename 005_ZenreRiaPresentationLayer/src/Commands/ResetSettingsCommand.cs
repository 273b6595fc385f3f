/*
 * Sends the reset-parameters command to the runner without inspecting the answers it returns.
 */
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
    public sealed class ResetSettingsCommand : ModelCommandBase
    {
        protected override void Execute()
        {
            Runner.Instance.Execute(new[] { "--reset-parameters" });
        }
    }
}
