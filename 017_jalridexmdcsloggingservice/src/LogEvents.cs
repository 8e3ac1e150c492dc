using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Represents the event for adding a log entry.
/// </summary>
[ExternalConsumer("MDSS", "Log ingestion", "Audit trail")]
[ExternalConsumer("MDSSC", "Log ingestion", "Audit trail")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class AddLogEvent : EventBusInternalMessage
{
    /// <summary>
    /// Gets or sets the log entry.
    /// </summary>
    public LogMessageDto? LogEntry { get; set; }
}

/// <summary>
/// Represents the event for cleaning up logs.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class CleanupLogsRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Gets or sets the date to delete logs older than.
    /// </summary>
    public DateTime DeleteOlderThanDate
    {
        get; set;
    }
}

/// <summary>
/// Represents the event for getting external logger by ID.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetExternalLoggerRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Gets or sets the identifier of the external logger.
    /// </summary>
    public required string ExternalLoggerId
    {
        get; set;
    }
}

/// <summary>
/// Represents the response for getting an external logger.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetExternalLoggerRpcResponse : RpcResponse
{
    /// <summary>
    /// Gets or sets the external logger.
    /// </summary>
    public ExternalLoggerConfigRpcMessage? ExternalLogger
    {
        get; set;
    }
}
