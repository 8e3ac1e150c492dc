/*
 * Internal bus message choosing which scheduled-scan query to run and an optional filter whose id
 * list, workflow id and storage id may each be null.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
internal sealed class ScheduledScanDbQueryEvent : EventBusInternalMessage
{
    /// <summary>
    /// Init-only and required, with GetByEventFilter as its initial value.
    /// </summary>
    public required GetScheduledScanQueryToCall QueryToCall { get; init; } = GetScheduledScanQueryToCall.GetByEventFilter;
    public GetScheduledScanEventFilter? Filter { get; init; }
}

[Serializable]
internal class GetScheduledScanEventFilter
{
    public IEnumerable<string>? ScheduledScanId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageId { get; init; }
}
