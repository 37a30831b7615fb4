/*
 * Lists the kinds of status message; members are numbered from 0 in declared order, starting at
 * ByteMessage.
 */
using System;
using EvroRia.Common;

namespace EvroRia.Common.Status
{
    public enum StatusMessageType
    {
        ByteMessage,
        Exception,
        DebugInfo,
        Warning,
        Information,
        Error,
        ErrorDetail,
        Failure,
        Failed,
        General,
        ServerError,
        Problem,
        Fatal,
        ProgramError,
        ProgramNotice,
        /// <summary>
        /// Debug is an alias: it takes DebugInfo's value, 2, so the two compare equal.
        /// </summary>
        Debug = DebugInfo
    }
}
