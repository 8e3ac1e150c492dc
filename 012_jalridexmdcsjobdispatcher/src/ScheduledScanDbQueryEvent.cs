/*
 * Scheduled-scan query: the event picks a GetScanQueryToCall and may add a filter by scheduled
 * scan IDs, workflow or storage, and the reply returns nullable ScheduledScanDto values.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class ScheduledScanDbQueryEvent : EventBusInternalMessage
{
    /// <summary>
    /// Because it is required, each object initializer must still set it, and that value replaces
    /// the GetByEventFilter default.
    /// </summary>
    public required GetScanQueryToCall QueryToCall { get; init; } = GetScanQueryToCall.GetByEventFilter;
    public GetScheduledScanEventFilter? Filter { get; init; }
}

[Serializable]
public class GetScheduledScanEventFilter
{
    public IEnumerable<string>? ScheduledScanId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageId { get; init; }
}

public sealed class GetScheduledScanQueryEventRpcResponse : RpcResponse
{
    public IEnumerable<ScheduledScanDto>? ScheduledScans { get; init; }
}
