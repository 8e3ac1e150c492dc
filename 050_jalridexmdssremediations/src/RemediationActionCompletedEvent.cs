using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Reports the outcome of a remediation action together with the context needed to retry it.
/// </summary>
[Serializable]
public sealed class RemediationActionCompletedEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    public string ScanInstanceId { get; set; }
    /// <summary>
    /// Carries the attempt count so the receiver can decide whether to retry.
    /// </summary>
    public required int RetryCount { get; set; }
    public required RemediationError RemediationError { get; set; }
    public required RemediationResult Result { get; set; }

    /// <remarks>
    /// Uses the Json string due to inconsistencies between the Json parsers in the MDSS services.
    /// </remarks>
    public required string StorageMetadata { get; set; }
    public required ProtocolType StorageProtocolType { get; set; }
    /// <summary>
    /// Account metadata is carried as a JSON string, like StorageMetadata.
    /// </summary>
    public required string AccountMetadata { get; set; }
    public required RemediationActionDetails ActionDetails { get; set; }
    public required int RemediationType { get; set; }
}
