using CommunicationUnit;
using ZenreRia.PresentationLayer.Resources;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Sets device parameters to factory settings
  /// </summary>
  public class FactorySettingsPresenterCommand : ModelCommandBase
  {
    protected override void Execute()
    {
      Runner.Instance.Execute(new[] { "--reset-parameters" });
    }
  }
}
