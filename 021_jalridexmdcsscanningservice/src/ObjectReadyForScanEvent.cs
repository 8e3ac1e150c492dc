using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event for an object to be sent to scan instance for processing
/// </summary>
[Serializable]
[ExternalConsumer("MDSS", "Full MDSS scanning workflow orchestration")]
public class ObjectReadyForScanEvent : EventBusInternalMessage
{
    /// <summary>
    /// Object Id to be scanned and processed
    /// </summary>
    public required string ObjectId { get; set; }

    /// <summary>
    /// Object information required for scanning
    /// </summary>
    [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)] // the bus serializes with Newtonsoft: keep the derived download type
    public required DownloadObjectInformation DownloadObjectInformation { get; init; }

    /// <summary>
    /// Telemetry property for the current attempt count
    /// </summary>
    public required int RetryCount { get; set; }

    /// <summary>
    /// Identifier of the scan pool that should be used for scanning the object
    /// </summary>
    public required string ScanPoolId { get; init; }

    /// <summary>
    /// Identifier of the failover scan pool that should be used if scanning with the primary pool fails
    /// </summary>
    public string FailOverScanPoolId { get; init; }

    /// <summary>
    /// Flag indicating if the failover scan pool is currently in use
    /// </summary>
    public required bool IsUsingFailOverPool { get; set; }

    /// <summary>
    /// Object type of the file to be scanned
    /// </summary>
    public required ObjectType ObjectType { get; set; }

    /// <summary>
    /// Describes the passwords that could really be used for extracting archive content.
    /// </summary>
    public IEnumerable<string> Passwords { get; init; } = Array.Empty<string>();
}
