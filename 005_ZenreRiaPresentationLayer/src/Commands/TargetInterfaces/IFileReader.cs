/*
 * Contract for a target holding one read document: its source file, an editable title and menu
 * header, open and close events, saving and printing.
 */
using System;

namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
    public interface IFileReader
    {
        event EventHandler DocumentOpened;
        event EventHandler DocumentClosed;
        bool IsDocumentOpened { get; }
        string SourceFile { get; }
        string Title { get; set; }
        string MenuHeader { get; set; }
        void ReadFile(string xml, string sourceFile);
        void Save();
        void Save(string path);
        void Print();
    }
}
