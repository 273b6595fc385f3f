/*
 * Sends the disconnect request through the Runner. CanExecute returns true, so the command runs
 * whatever the device-enabled state checked by the base class.
 */
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  public sealed class DisconnectCommand1 : ModelCommandBase
  {
    protected override void Execute()
    {
      Runner.Instance.Execute(new[] { "--disconnect" });
    }

    public override bool CanExecute(object parameter)
    {
      return true;
    }
  }
}
