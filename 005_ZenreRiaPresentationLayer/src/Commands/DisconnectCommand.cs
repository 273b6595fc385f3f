using CommunicationUnit;
using CommunicationUnit.Answers;
using ZenreRia.PresentationLayer.Commands.TargetInterfaces;
using ZenreRia.PresentationLayer.DataProviding;
using ZenreRia.PresentationLayer.DataProviding.Threading;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Disconnects from device
  /// </summary>
  public sealed class DisconnectCommand : ModelCommandBase
  {
    protected override void Execute()
    {
      Runner.Instance.Execute(new[] { "--disconnect" });
    }
		/// <summary>
		/// Informs if device is enabled
		/// </summary>
    public override bool CanExecute(object parameter)
    {
			// When this command will be executing.
      if (ThreadManager.Instance.ExecutingTask)
      {
        return true;
      }

			// Gets unit config reader.
      var configurationReader = DataProvider.Instance.Get<IUnitConfigurationReader>(this);

			// Gets settings value.
      var state = configurationReader.UnitReadSettingByName("CommunicationType");
      // can execute only if current type of communication is serial
      if (state == "Serial")
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Call this when the communication type setting changes, so bound controls query CanExecute
    /// again.
    /// </summary>
    public void OnCommunicationTypeChanged()
    {
      this.RaiseCanExecuteChanged();
    }
  }
}
