/*
 * Message that starts one remediation action on an object, carrying object, scan, storage and
 * account metadata as strings together with the action details. RetryCount starts at zero,
 * ScanInstanceId is optional, and RemediationType is a plain int.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationActionStartEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    public required string ObjectMetadata { get; set; }
    public required string ScanMetadata { get; set; }
    public required string StorageMetadata { get; set; }
    public required string AccountMetadata { get; set; }
    public int RetryCount { get; set; }
    public required ProtocolType StorageProtocolType { get; set; }
    public string ScanInstanceId { get; set; }
    public required RemediationActionDetails ActionDetails { get; set; }
    public required int RemediationType { get; set; }
}
