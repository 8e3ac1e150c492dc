/*
 * Request to pre-process a remediation action, carrying object, storage, scan and account metadata
 * as strings and the action type; the storage protocol type is optional.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationActionPreProcessRpcEvent : EventBusInternalMessage
{
    public required string ObjectMetadata { get; init; }

    public required string StorageMetadata { get; init; }

    public required string ScanMetadata { get; init; }

    public required RemediationActionType Action { get; init; }
    public ProtocolType StorageProtocolType { get; init; }
    public required string AccountMetadata { get; set; }
}
