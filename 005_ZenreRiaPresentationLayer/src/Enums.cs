/*
 * Shared enumerations: connection state, the current text or property view, which page view model
 * takes output, file dialog description and filter keys per format, and the status of a dialog
 * answer.
 */
namespace ZenreRia.PresentationLayer
{
    public enum ConnectionState
    {
        ConnectedNow,
        ConnecetedLast,
    }

    public enum CurrentView
    {
        TextView,
        PropertyView,
    }

    public enum CurrentOutputProvider
    {
        None,
        OutputPageViewModel,
        XmlPageViewModel,
        CanvasPageViewModel,
    }

    public enum FileExtension
    {
        XmlFileDescription,
        XmlFileFilter,
        CsvFileDescription,
        CsvFileFilter,
        HtmlFileDescription,
        HtmlFileFilter,
        AnyFileFilter,
    }

    public enum DialogStatus
    {
        NotShowNow,
        AnswerOK,
        AnswerCancel
    }

}
