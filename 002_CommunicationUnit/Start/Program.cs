using System;
using System.IO;

namespace CommunicationUnit
{
    /// <summary>
    /// The CU console: hands its arguments to the Runner, or one XML command file to
    /// Runner.Execute(fileName). The Runner prints each answer.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0].EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && File.Exists(args[0]))
                Runner.Instance.Execute(args[0]);
            else
                Runner.Instance.Execute(args);
            Runner.Instance.Disconnect();
            return 0;
        }
    }
}
