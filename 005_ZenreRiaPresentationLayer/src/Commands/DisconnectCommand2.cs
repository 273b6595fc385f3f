/*
 * Disconnects on a thread-pool thread, so Execute and its ThreadManager task end before
 * disconnecting finishes.
 */
using System.Threading;
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
  public sealed class DisconnectCommand2 : ModelCommandBase
  {
    protected override void Execute()
    {
      ThreadPool.QueueUserWorkItem(arg =>
      {
        Runner.Instance.Disconnect();
      });
    }

    public override bool CanExecute(object parameter)
    {
      return true;
    }
  }
}
