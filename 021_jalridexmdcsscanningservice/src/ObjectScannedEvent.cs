using jalridex.mdss.eventbus.common;
using System;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event for an object that was scanned by a scan instance.
/// </summary>
[Serializable]
public sealed class ObjectScannedEvent : EventBusInternalMessage
{
    /// <summary>
    /// ObjectId of the object that was scanned
    /// </summary>
    public required string ObjectId { get; set; }

    /// <summary>
    /// ScanInstance Id that was used to scan the object
    /// </summary>
    public required string ScanInstanceId { get; set; }

    /// <summary>
    /// Session cookie of the engine used for the scan
    /// </summary>
    public string SessionCookie { get; set; }

    /// <summary>
    /// Object type of the file to be scanned
    /// </summary>
    public required ObjectType ObjectType { get; set; }
}
