/*
 * Message that starts a triggered action on one object, carrying object, scan, storage and
 * remediation metadata as strings, together with the action type and protocol type. RetryCount is
 * optional and starts at zero.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class TriggeredActionStartEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    public required string ObjectMetadata { get; set; }
    public required string ScanMetadata { get; set; }
    public required string StorageMetadata { get; set; }
    public required ObjectTriggeredActionType Action { get; set; }
    public required string RemediationMetadata { get; set; }
    public int RetryCount { get; set; }
    public required ProtocolType StorageProtocolType { get; set; }
}
