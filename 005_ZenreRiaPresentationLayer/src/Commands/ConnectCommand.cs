/*
 * Runs the connect request through the Runner on the model thread, then writes the connection
 * message to the output provider on the view thread.
 */
using CommunicationUnit;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Connects to device
  /// </summary>
  public sealed class ConnectCommand : ModelCommandBase
  {
    protected override void Execute()
    {
      var output = DataProvider.Instance.Get<IOutputProvider>(this);
      Runner.Instance.Execute(new[] { "--connect" });
      ThreadManager.Instance.InvokeView((System.Action<string>)output.Write, Variable.EstablishConnection);    
    }

    /// <summary>
    /// Always true, so unlike the base class this command does not wait for the device to be
    /// enabled.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
      return true;
    }
  }
}
