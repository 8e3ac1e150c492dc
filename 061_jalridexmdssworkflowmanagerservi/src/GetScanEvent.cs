using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event raised when a request to get a scan has been received.
/// </summary>
internal class GetScanEvent : EventBusInternalMessage
{
    /// <summary>
    /// Filter used for getting scan data
    /// </summary>
    public required GetScanEventFilter Filter { get; init; }

    /// <summary>
    /// Because the member is required, callers must always set it, so this default never applies on
    /// its own.
    /// </summary>
    public required GetScanQueryToCall QueryToCall { get; init; } = GetScanQueryToCall.GetByEventFilter;
}
