/*
 * Identifiers for commands, responses and notifications. Most come as a Cmd_ member directly
 * followed by its Rsp_ member. Some commands have no response, and the Ntf_ members near the end
 * are notifications. No member has an explicit value, so each is numbered by its position from
 * zero. Inserting or reordering members changes the number of every later one, which matters
 * wherever these values are stored or compared as integers.
 */
namespace CommonData
{
    public enum eCommandID 
    {
        /// <summary>
        /// Watchdog client registration and heartbeat, each command directly followed by its
        /// response.
        /// </summary>
        Cmd_DeregisterWatchdogClient,
        Rsp_DergisterWatchdogClient,
        Cmd_RegisterWatchdogClient,
        Rsp_RegisterWatchdogClient,
        Cmd_Watchdog,
        Rsp_Watchdog,
        Cmd_WatchdogMissed,
        Rsp_WatchdogMissing,
        Cmd_Ping,
        Rsp_Ping,
        /// <summary>
        /// Incoming data has three paths, each with its own pair: plain, push and UDP.
        /// </summary>
        Cmd_IncomingData,
        Rsp_IncomingData,
        Cmd_IncomingPushData,
        Rsp_IncomingPushData,
        Cmd_IncomingUDPData,
        Rsp_IncomingUDPData,
        Cmd_SetDJCounts,
        Rsp_SetDJCounts,
        Cmd_CheckFiles,
        Rsp_CheckFiles,
        Cmd_ImportFiles,
        Rsp_ImportFiles,
        Cmd_WrongState,
        Rsp_WrongState,
        /// <summary>
        /// Connection setup for each transport: IPT master, LAN, serial modem and UDP activation,
        /// followed by a connect timeout pair.
        /// </summary>
        Cmd_ConnectToIPTMaster,
        Rsp_ConnectToIPTMaster,
        Cmd_ConnectToLan,
        Rsp_ConnectToLan,
        Cmd_ConnectToSerialModem,
        Rsp_ConnectToSerialModem,
        Cmd_UDP_Activate,
        Rsp_UDP_Activate,
        Cmd_ConnectTimeout,
        Rsp_ConnectTimeout, 
        
        /// <summary>
        /// Disconnect requests; the two ConnectionLost members here have no matching response
        /// member.
        /// </summary>
        Cmd_DisconnectIPT,
        Rsp_DisconnectIPT,
        Cmd_DisconnectTCP,
        Rsp_DisconnectTCP,
        Cmd_ConnectionLostTCP,
        Cmd_DisconnectSerialModem,
        Rsp_DisconnectSerialModem,
        Cmd_ConnectionLostSerialModem,

        /// <summary>
        /// Reconnect and teardown variants, again as command and response pairs.
        /// </summary>
        Cmd_ReconnectToIPTMaster,
        Rsp_ReconnectToIPTMaster,
        Cmd_ReconnectToLan,
        Rsp_ReconnectToLan,
        Cmd_ReconnectToSerialModem,
        Rsp_ReconnectToSerialModem,
        Cmd_UDP_Deactivate,
        Rsp_UDP_Deactivate,
        Cmd_DisconnectTimeout,
        Rsp_DisconnectTimeout,
        Cmd_DisconnectBySocket,
        Rsp_DisconnectBySocket,
        Cmd_DisconnectFromClientByClient,
        Rsp_DisconnectFromIPTClientByIPTClient,
        /// <summary>
        /// Three IPT loss events with no response member, then a lone response for loss while idle.
        /// </summary>
        Cmd_IPTMasterConnectionLost,
        Cmd_IPTPushChannelClosed,
        Cmd_IPTMasterConnectionLostWhileOnConnect,
        Rsp_IPTMasterConnectionLostInIdle,
        Cmd_ConnectToIPTClient,
        Rsp_ConnectToIPTClient,
        Cmd_ConnectToClient,
        Rsp_ConnectToClient,
        Cmd_DisconnectFromIPTClient,
        Rsp_DisconnectFromIPTClient,
        Cmd_DisconnectFromClient,
        Rsp_DisconnectFromClient,
        Cmd_RegisterPushTarget,
        Rsp_RegisterPushTarget,
        Cmd_DeregisterPushTarget, 
        Rsp_DeregisterPushTarget, 
        
        Cmd_Done,
        Rsp_Done,
        /// <summary>
        /// Sending data has one pair per transport: IPT, LAN, modem and UDP.
        /// </summary>
        Cmd_IPTSendData,
        Rsp_IPTSendData,
        Cmd_LANSendData,
        Rsp_LANSendData,
        Cmd_ModemSendData,
        Rsp_ModemSendData,
        Cmd_UDPSendData,
        Rsp_UDPSendData,
        /// <summary>
        /// Cache and import each have store and fetch pairs; the cache stores requests and
        /// responses separately.
        /// </summary>
        Cmd_CacheStoreRes,
        Rsp_CacheStoreRes,
        Cmd_CacheStoreReq,
        Rsp_CacheStoreReq,
        Cmd_CacheFetch,
        Rsp_CacheFetch,
        Cmd_ImportStore,
        Rsp_ImportStore,
        Cmd_ImportFetch,
        Rsp_ImportFetch,
        /// <summary>
        /// DJ lifecycle: state change, start, remove, process and send. Cmd_CreatDummyDJ has no
        /// response member.
        /// </summary>
        Cmd_OnDJStateChanged,
        Rsp_OnDJStateChanged,
        Cmd_DJStart,
        Rsp_DJStart,
        Cmd_DJRemove,
        Rsp_DJRemove,
        Cmd_CreatDummyDJ,
        Cmd_DJProcess,
        Rsp_DJProcess,
        Cmd_DJSendData,
        Rsp_DJSendData,

        /// <summary>
        /// Firmware update steps, mostly paired, in the order start, stop, status, file check,
        /// init, build, send, receive, retry, OK, error and timeout.
        /// </summary>
        Cmd_UpdateFirmeware_Start,
        Rsp_UpdateFirmeware_Start,
        Cmd_UpdateFirmeware_Stop,
        Rsp_UpdateFirmeware_Stop,
        Cmd_UpdateFirmeware_Status,
        Rsp_UpdateFirmeware_Status,
        /// <summary>
        /// This response and Rsp_UpdateFirmeware_CheckFile_Info are extra responses with no command
        /// of their own.
        /// </summary>
        Rsp_UpdateFirmeware_Status_Ready,

        Cmd_UpdateFirmeware_CheckFile,
        Rsp_UpdateFirmeware_CheckFile,

        Rsp_UpdateFirmeware_CheckFile_Info,
        
        Cmd_UpdateFirmeware_Init,
        Rsp_UpdateFirmeware_Init,
        
        Cmd_UpdateFirmeware_Build,
        Rsp_UpdateFirmeware_Build,
       
        Cmd_UpdateFirmeware_SendData,
        Rsp_UpdateFirmeware_SendData,
        
        Cmd_UpdateFirmeware_RcvData,
        Rsp_UpdateFirmeware_RcvData,
        
        Cmd_UpdateFirmeware_RcvDataFragmentary,
        Rsp_UpdateFirmeware_RcvDataFragmentary,
       
        Cmd_UpdateFirmeware_Retry,
        Rsp_UpdateFirmeware_Retry,
       
        Cmd_UpdateFirmeware_OK,
        Rsp_UpdateFirmeware_OK,
        
        Cmd_UpdateFirmeware_Error,
        Rsp_UpdateFirmeware_Error,
        
        Cmd_UpdateFirmeware_Timeout,
        Rsp_UpdateFirmeware_Timeout,
        
        Cmd_UpdateFirmeware_FileReadingError,
        Rsp_UpdateFirmeware_FileReadingError,
        
        /// <summary>
        /// The wrong-command error is a command only, with no response member.
        /// </summary>
        Cmd_UpdateFirmeware_WrongCmdError,
        
        /// <summary>
        /// Job control: stop, pause, reset, resume and a DJ response timeout, each with its
        /// response.
        /// </summary>
        Cmd_DJStop,
        Rsp_DJStop,
        Cmd_Pause,
        Rsp_Pause,
        Cmd_Reset,
        Rsp_Reset,
        Cmd_Resume,
        Rsp_Resume,
        Cmd_DJResponseTimeout,
        Rsp_DJResponseTimeout,
        Cmd_BuildPLCDJs,
        Rsp_BuildPLCDJs,
        Cmd_ExportFile,
        Rsp_ExportFile,
        Cmd_ExportDevFile,
        Rsp_ExportDevFile,
        /// <summary>
        /// Change events for DJ progress and UCtrl status, plus log printing and progress bar
        /// timeout control.
        /// </summary>
        Cmd_OnDJProgressChanged,
        Rsp_OnDJProgressChanged,
        Cmd_OnUCtrlStatusChanged,
        Rsp_OnUCtrlStatusChanged,
        Cmd_PrintLog,
        Rsp_PrintLog,
        Cmd_ResetProgressBarTimeout,
        Rsp_ResetProgressBarTimeout,
        Cmd_DisableProgressBarTimeout,
        Rsp_DisableProgressBarTimeout,

        /// <summary>
        /// Panel and wizard display commands; next and previous panel have no response member.
        /// </summary>
        Cmd_ShowAdjustionPanel,
        Rsp_ShowAdjustionPanel,
        Cmd_ShowNextAdjustionPanel,
        Cmd_ShowPrevAdjustionPanel,
        Cmd_ShowWizard,
        Rsp_ShowWizard,
        Cmd_ProcessMonitorClicked,
        Rsp_ProcessMonitorClicked,
        Cmd_JobCanceled,
        Rsp_JobCanceled,
        /// <summary>
        /// Commands without responses, followed by a disconnect pair.
        /// </summary>
        Cmd_SetConnectionStatus,
        Cmd_DevTypeDetected,
        Cmd_GuiChange,

        Cmd_GetAtResponse,
        Cmd_Disconnect,
        Rsp_Disconnect,


        /**
        * auto devicetype selecting
        */
        Cmd_Template_OK,
        /// <summary>
        /// None of the template members has a response counterpart.
        /// </summary>
        Cmd_Template_NotOK,
        Cmd_Template_Start,
        Cmd_Template_SelectNextDevice,
        Cmd_Template_DoWork,
        Cmd_Template_Pause,
        Cmd_Template_OnTimeOut,

        /// <summary>
        /// Commands and notifications of the MUCCfgMsgHandler message interface.
        /// </summary>
        Cmd_IPT_Login,
        /// <summary>
        /// Unlike the Cmd_/Rsp_ pairs above, this interface answers Cmd_ requests with separate
        /// Ntf_ members listed after them.
        /// </summary>
        Cmd_IPTDevData,
        Cmd_IPT_LogOut,
        Cmd_IPT_DisconnectFromClient,
        Cmd_Connect_LAN,
        Cmd_Connect_MODEM,
        Cmd_LAN_Disconnect,
        Cmd_MODEM_Disconnect,
        Cmd_LAN_SendData,
        Cmd_MODEM_SendData,
        Cmd_UDP_SendData,
        Cmd_UDP_CreateConnection,
        Cmd_UDP_CloseConnection,
        Cmd_IPT_PushTargetRegisterRequest,
        Cmd_IPT_PushTargetDeregisterRequest,
        /// <summary>
        /// Notifications, several of them mirroring a command above, such as login, push target
        /// registration and LAN or modem connection.
        /// </summary>
        Ntf_IPT_Login,
        Ntf_IPT_ClosingConnection,
        Ntf_ReceivedData,
        Ntf_ConnectionToIPTClient,
        Ntf_DisconnectFromIPTClient,
        Ntf_IPT_PushTargetRegisterResponse,
        Ntf_IPT_ReceivedPushData,
        Ntf_Connection_LAN,
        Ntf_LAN_Disconnected,
        Ntf_Connection_MODEM,
        Ntf_Modem_Disconnected,
        Ntf_UDP_ReceivedData,
        /// <summary>
        /// This is the last member and has the highest value, so adding new members after it leaves
        /// all earlier values unchanged.
        /// </summary>
        Mux_Console_MsgAnzeigen
    }
}
