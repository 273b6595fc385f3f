namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Base class for commands that take data from the UI and write it to the device
  /// </summary>
  public abstract class WriteModelCommandBase : ModelCommandBase
  {
    protected abstract void GetDataFromUi();

    protected abstract void WriteDataToDevice();

    /// <summary>
    /// The UI data is taken before the write, so WriteDataToDevice can rely on fields filled by
    /// GetDataFromUi.
    /// </summary>
    protected override void Execute()
    {
      GetDataFromUi();
      WriteDataToDevice();
    }
  }
}
