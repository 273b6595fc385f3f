using System;
using System.IO;

namespace ZenreRia.PresentationLayer.DataProviding.Threading
{
    /// <summary>
    /// The console of the model tasks: what the Runner prints while a task runs goes to the task's
    /// output stream, and back to standard output when the task is done.
    /// </summary>
    internal static class ModelConsole
    {
        /// <summary>
        /// Sends console output to the given writer; null stands for standard output.
        /// </summary>
        public static TextWriter Out
        {
            set { Console.SetOut(value ?? StandardOutput()); }
        }

        public static TextWriter Error
        {
            get { return Console.Error; }
        }

        /// <summary>
        /// Flushes the task's output and puts standard output back; the task's writer stays open.
        /// </summary>
        public static void Close()
        {
            Console.Out.Flush();
            Console.SetOut(StandardOutput());
        }

        private static TextWriter StandardOutput()
        {
            return new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
        }
    }
}
