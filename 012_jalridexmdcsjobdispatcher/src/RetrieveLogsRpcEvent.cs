/*
 * Log retrieval request holding a start index, a count and an optional AuditLogFilter; both
 * integers are 0 when unset.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RetrieveLogsRpcEvent : EventBusInternalMessage
{
    public int StartIndex { get; set; }

    public int Count { get; set; }

    public AuditLogFilter? AuditLogFilter { get; set; }
}
