using System;
using System.Linq;
using CommunicationUnit;

namespace ZenreRia.PresentationLayer.Commands
{
  /// <summary>
  /// Uses for connection to device
  /// </summary>
  public sealed class DeviceConnection : IDisposable
  {
    public DeviceConnection()
    {
      // The constructor connects straight away; Dispose disconnects.
      Runner.Instance.Execute(new[] { "--connect" });
    }

    public void Dispose()
    {
      Disconnect();
    }

    private void Disconnect()
    {
      Runner.Instance.Execute(new[] { "--disconnect" })
        .ToList();
    }
  }
}
