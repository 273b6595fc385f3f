namespace CommonData
{
    /// <summary>
    /// A device job owns its message jobs and exposes them to the GUI through two separate seek
    /// cursors, handled and unhandled.
    /// </summary>
    public interface IDeviceJob
    {
        void setStatus(DeviceStatusId next_status); // triggerd by device object itself
        int getProgressValue();
        void setStartTime();
        string getStartTime();
        string getStartSince();

        bool addMsgJob(IMsgJob msgJob);
        /// <summary>
        /// Each call moves its cursor on; call the matching reset method before walking the list
        /// again.
        /// </summary>
        IMsgJob getNextHandledIMsgJob();
        IMsgJob getNextUnhandledIMsgJob();
        void resetSeeking_NextHandledIMsgJob(); // triggerd by gui object
        void resetSeeking_NextUnhandledIMsgJob(); // triggerd by gui object

        int getXSMLReqMsgCount(); // triggerd by gui object
        int getXSMLRspMsgCount(); // triggerd by gui object

        void Clear();
    }
}
