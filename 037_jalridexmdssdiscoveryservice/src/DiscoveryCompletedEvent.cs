using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Published when discovery for a storage ends, carrying the outcome as a numeric state for the
/// scan.
/// </summary>
[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class DiscoveryCompletedEvent : EventBusInternalMessage
{
    /// <summary>
    /// The storage id that at the end of the discovery progress contains the number of objects which have to be processed.
    /// </summary>
    public required string StorageId { get; set; }

    public required string ScanId { get; set; }

    public required int DiscoveryFinishedState { get; set; }
}
