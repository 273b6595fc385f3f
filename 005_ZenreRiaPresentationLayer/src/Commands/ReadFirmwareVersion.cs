/*
 * Asks the device for its firmware version and keeps the first answer. The command counts as
 * successful only when that answer is a firmware version answer, and only then is a success
 * message written.
 */
using System;
using System.Linq;
using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Reads firmware version
  /// </summary>
  public sealed class ReadFirmwareVersion : ModelCommandBase
  {
    private Answer answer;

    /// <summary>
    /// False before the first execution, because the stored answer stays null until then.
    /// </summary>
    public bool IsSuccess
    {
        get { return answer is ReadFirmwareVersionAnswer; }
    }

    protected override void Execute()
    {
      var output = DataProvider.Instance.Get<IOutputProvider>(this);
      answer = Runner.Instance.Execute(new[] { CommunicationLibArgs.ReadFirmwareVersion }).ElementAt(0);
      if (IsSuccess)
      {
        ThreadManager.Instance.InvokeView((Action<string>)output.Write, "Succsesfuly connected");
      }
      
    }

    public override bool CanExecute(object parameter)
    {
      return true;
    }
  }
}
