namespace ZenreRia.PresentationLayer.Resources
{
    /// <summary>
    /// Error texts of the presentation layer.
    /// </summary>
    internal static class ErrorMessages
    {
        internal const string IncorrectConfig = "The configuration is not valid.";

        internal const string QueueEmptyMessage = "The queue is empty.";
    }
}
