/*
 * Carries the outcome of a driver operation: a success flag fixed at construction and a settable
 * message that starts empty, which GSMDriver3 fills with the failure reason.
 */
namespace CommunicationUnit.Drivers
{
  internal class DriverOperationResult
  {
    private bool isSuccessful;

    #region Public Properties

    public string Message { get; set; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
      "Microsoft.Design",
      "CA1720:IdentifiersShouldNotContainTypeNames",
      MessageId = "bool")]
    public bool IsSuccessful
    {
      get { return isSuccessful; }
    }

    #endregion

    #region Constructor

    public DriverOperationResult(bool isSuccessful)
    {
      this.isSuccessful = isSuccessful;
      Message = string.Empty;
    }

    #endregion
  }
}
