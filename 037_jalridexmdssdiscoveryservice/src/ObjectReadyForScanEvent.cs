/*
 * Bus message that hands one object over for scanning. It carries download details, passwords, a
 * retry count, the scan pool to use, an optional fail-over pool and a flag for whether the
 * fail-over pool is in use.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for events")]
public sealed class ObjectReadyForScanEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }

    /// <summary>
    /// Starts as an empty list when the sender sets no passwords.
    /// </summary>
    public IEnumerable<string> Passwords { get; init; } = [];

    [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)] // the bus serializes with Newtonsoft: keep the derived download type
    public required DownloadObjectInformation DownloadObjectInformation { get; init; }

    public required int RetryCount { get; set; }

    public required string ScanPoolId { get; init; }

    public string? FailOverScanPoolId { get; init; }

    /// <summary>
    /// Settable after construction, unlike the two pool ids, which are init-only.
    /// </summary>
    public required bool IsUsingFailOverPool { get; set; }

    public required ObjectType ObjectType { get; set; }
}
