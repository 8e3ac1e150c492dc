/*
 * Event bus message that carries one LogMessageDto; LogService publishes it with the TenantId
 * taken from the tenant provider.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[System.Serializable]
public sealed class AddLogEvent : EventBusInternalMessage
{
    public LogMessageDto LogEntry {get;set;}
}
