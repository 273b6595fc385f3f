/*
 * Text output target: it writes text directly or exposes a replaceable TextWriter.
 */
using System.IO;

namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
    public interface IOutputProvider
    {
        void Write(string text);
        TextWriter OutputStream { get; set; }

    }
}
