/*
 * Message carrying one cutoff date for log cleanup.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class CleanupLogsRpcEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Left unset, the value is DateTime.MinValue. Nothing here fixes the DateTime Kind.
        /// </summary>
        [DataMember(Name = nameof(DeleteOlderThanDate))]
        public DateTime DeleteOlderThanDate { get; set; }
    }
}
