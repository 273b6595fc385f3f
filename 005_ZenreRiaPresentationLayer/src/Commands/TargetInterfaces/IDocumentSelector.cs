/*
 * Supplies a file path to open, and one to save given a default name and extension.
 */
namespace ZenreRia.PresentationLayer.Commands.TargetInterfaces
{
    public interface IDocumentSelector
	{
		string GetFilePathForOpen();
		string GetFilePathForSave(string defaultName, string defaultExt);
	}
}
