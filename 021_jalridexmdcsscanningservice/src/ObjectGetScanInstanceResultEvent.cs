using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// SerializationBinder for the object that is received when the scanning for a specific object is ready
/// </summary>
[Serializable]
public sealed class ObjectGetScanInstanceResultEvent : ObjectReadyForScanEvent
{
    /// <summary>
    /// The response of the scanning message
    /// </summary>
    public InitiateScanCommandResponse InitScanCommandResponse { get; init; }
}
