/*
 * Bus message carrying one cutoff timestamp, DeleteOlderThanDate, plus the inherited Id and
 * Created.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class CleanupLogsRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = "DeleteOlderThanDate")]
    public DateTime DeleteOlderThanDate { get; set; }

}
