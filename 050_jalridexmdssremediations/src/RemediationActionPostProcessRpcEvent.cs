/*
 * Request to post-process a remediation action, carrying object, storage and scan metadata as
 * strings plus the action type. Remediation metadata, protocol type and the delete-moved-file flag
 * are optional and take defaults when unset.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationActionPostProcessRpcEvent : EventBusInternalMessage
{
    public required string ObjectMetadata { get; init; }

    public required string StorageMetadata { get; init; }

    public required string ScanMetadata { get; init; }
    public required RemediationActionType Action { get; init; }

    public string RemediationMetadata { get; init; }
    public ProtocolType StorageProtocolType { get; init; }
    public bool ShouldDeleteMovedFile { get; init; }
}
