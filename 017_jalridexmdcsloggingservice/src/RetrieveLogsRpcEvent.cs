/*
 * Request for stored log entries, given a start index, a count and an audit filter. The
 * ExternalConsumer attributes record two outside consumers, each for log ingestion and audit
 * trail.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
[ExternalConsumer("MDSS", new[] { "Log ingestion", "Audit trail" }), ExternalConsumer("MDSSC", new[] { "Log ingestion", "Audit trail" })]
public sealed class RetrieveLogsRpcEvent : EventBusInternalMessage
{
    public int StartIndex { get; set; }

    public int Count { get; set; }

    public AuditLogFilter AuditLogFilter { get; set; }
}
