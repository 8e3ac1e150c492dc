using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Abstract base for all re-encryption Fanout promote events published by
/// ReEncryptionCommandHandler and consumed by DataReEncryptionSaga.
/// Each concrete subclass maps to one re-encryption operation type.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
[JsonDerivedType(typeof(PromoteAccountScanWorkflowSnapshotsEvent), nameof(PromoteAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(PromoteAccountRemediationsEvent), nameof(PromoteAccountRemediationsEvent))]
[JsonDerivedType(typeof(PromoteScanWorkflowSnapshotRemediationsEvent), nameof(PromoteScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionPromoteEvent : EventBusInternalMessage
{
    /// <summary>DataReEncryptionTask.Id </summary>
    public required string Id { get; set; }
}

/// <summary>
/// Request promotion of all ScanWorkflowDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class PromoteAccountScanWorkflowSnapshotsEvent : ReEncryptionPromoteEvent;

/// <summary>
/// Request promotion of all RemediationDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class PromoteAccountRemediationsEvent : ReEncryptionPromoteEvent;

/// <summary>
/// Request promotion of all ScanWorkflowDataTouch and RemediationDataTouch records
/// for a specific scan workflow within an account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class PromoteScanWorkflowSnapshotRemediationsEvent : ReEncryptionPromoteEvent;
