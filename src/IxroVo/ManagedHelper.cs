using System.Collections.Generic;

namespace IxroVo
{
    public enum PMDomainStatus
    {
        kPMSLiveDomain_Out = 0,
        kPMSLiveDomain_In,
        kPMSLiveDomain_LoginProgress,
        kPMSLiveDomain_LogoutProgress,
        kPMSLiveDomain_Error_UnAuthorized
    }

    public enum PMState
    {
        /// <summary>
        /// Values run consecutively from 0x3E8 upward and are not flags; a new state appended at
        /// the end keeps existing numbers unchanged.
        /// </summary>
        kState_Uninit = 0x3E8,
        kState_Init = 0x3E9,
        kState_Running = 0x3EA,
        kState_Stopping = 0x3EB,
        kState_Stopped = 0x3EC,
        kState_Paused = 0x3ED,
        kState_Exception = 0x3EE,
        kState_Exit = 0x3EF,
        kState_InSession = 0x3F0,
        kState_OutSession = 0x3F1
    }

    /// <summary>
    /// Implicit numbering from zero, so inserting a member shifts every later code; append new
    /// codes at the end.
    /// </summary>
    public enum PMPlayerError { kPMSError_NoError = 0x00, kPMSError_FeatureNotSupport, kPMSError_PeerUnreachable, kPMSError_PeerNotAccept, kPMSError_AuthenticationFailed, kPMSError_Command_HandlerNotFound, kPMSError_Command_ParseError, kPMSError_OtherError, kPMSError_PeerNotAccept_MaxClient, kPMSError_PeerNotAccept_FeatureExist, kPMSError_Channel_Block, kPMSError_PeerNotAccept_JoinerExist, kPMSError_PeerNotAccept_NotCompatible, NON_BLOCK, CANNOT_CONNECT, INVALID_RECORD };
    public delegate void PropertyEventHandler(object oldValue, object newValue);

    /// <summary>
    /// A command's reply handler, and the handler of a command that the peer sends: InData holds
    /// the values received, OutData takes the values the handler answers with.
    /// </summary>
    public delegate void PMCommandHandler(Dictionary<string, object> InData, Dictionary<string, object> OutData);

    /// <summary>
    /// A data receiver's handler: "Ticket" and "Event" (uint) of each data event; for received
    /// data (Event 0x0002) also "DataLen" (uint) and "Data" (IntPtr, valid during the call).
    /// </summary>
    public delegate void PMDataEventHandler(Dictionary<string, object> InData);

    /// <summary>
    /// The check points the engine reports under "Notification_CheckPoints"; the values are the
    /// engine's own.
    /// </summary>
    public enum PMCheckPointType
    {
    }
}
