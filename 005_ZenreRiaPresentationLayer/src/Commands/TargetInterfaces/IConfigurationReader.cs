/*
 * Contract for a target that reads configuration XML or a titled file and tracks one open document
 * through open and close events. It also saves that document, to its source or a given path, and
 * prints it.
 */
using System;

namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
    public interface IConfigurationReader
    {
        event EventHandler DocumentOpened;
        event EventHandler DocumentClosed;
        bool IsDocumentOpened { get; }
        string SourceFile { get; }
        void ReadConfiguration(string xml, string sourceFile);
        void ReadFile(string xml, string sourceFile, string title);
        void Save();
        void Save(string path);
        void Print();
    }
}
