using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event for when a scan instance is unavailable and the object to be scanned needs to be transfered to another scan instance.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for events")]
public sealed class ScanInstanceUnavailableEvent : EventBusInternalMessage
{
    /// <summary>
    /// Id of the scan instance that is unavailable 
    /// </summary>
    public required string ScanInstanceId { get; set; }

    /// <summary>
    /// Information about the object to be scanned by the new scan instance
    /// </summary>
    public required string ObjectId { get; set; }

    /// <summary>
    /// Download information copied from the original scan request, so the object can be sent to
    /// another instance without fetching it again.
    /// </summary>
    public required DownloadObjectInformation DownloadObjectInformation { get; init; }

    /// <summary>
    /// Telemetry property for the current attempt count
    /// </summary>
    public required int RetryCount { get; set; }

    /// <summary>
    /// Primary pool of the original request, kept so the retry reaches the same pool.
    /// </summary>
    public required string ScanPoolId { get; init; }

    /// <summary>
    /// Optional failover pool; null when the original request had none.
    /// </summary>
    public string FailOverScanPoolId { get; init; }

    /// <summary>
    /// Carries over whether the failover pool was already in use, so a retry keeps the same pool
    /// choice.
    /// </summary>
    public required bool IsUsingFailOverPool { get; init; }

    /// <summary>
    /// Object type of the file that was supposed to be scanned
    /// </summary>
    public required ObjectType ObjectType { get; set; }

    /// <summary>
    /// Describes the passwords that could really be used for extracting archive content.
    /// </summary>
    public IEnumerable<string> Passwords { get; init; } = Array.Empty<string>();
}
