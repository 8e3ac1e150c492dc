using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event published when a scan instance has been updated
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ScanInstanceUpdatedEvent : EventBusInternalMessage
{
    /// <summary>
    /// Pool that owns the updated scan instance.
    /// </summary>
    public required string ScanPoolId { get; init; }

    /// <summary>
    /// Id of the updated scan instance; stays set even when Url is empty for a deletion.
    /// </summary>
    public required string ScanInstanceId { get; init; }

    /// <summary>
    /// Not required, so it holds the enum default when it is not set.
    /// </summary>
    public ScanInstanceTypeDto ScanInstanceType { get; init; }

    /// <summary>
    /// Url of the scan instance, a null or empty value means the scan instance has been deleted
    /// </summary>
    public string Url { get; init; }
}
