/*
 * Status values from idle and missing-data states through processing and completion to failures.
 * Unlike eConnectionSource, no member has an explicit number, so declaration order sets each
 * value, with Idle as zero.
 */
namespace CommonData
{
    public enum eStatusId
    {
        Idle,
        NoLoginData,
        NoParameterData,
        NoParameterDataForDC,
        Initialized,
        Processing,
        Reading,
        ProcessingCollectPLCs,
        ProcessingDC,
        ReadingDC,
        ProcessCompleted,
        NotAllProcessCompleted,
        AttentionFalse,
        NoConnection,
        ConnectionLost,
        LoginRejected,
        ProcessingMUCPLCs,
        Connecting,
        ResponseTimeout,
        Abbort,
        Ignored
    }
}
