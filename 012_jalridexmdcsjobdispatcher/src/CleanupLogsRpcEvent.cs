/*
 * Event-bus message carrying one cutoff date for a log cleanup.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class CleanupLogsRpcEvent : EventBusInternalMessage
{
    public DateTime DeleteOlderThanDate { get; set; }
}
