using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Abstract base for all re-encryption Fanout rollback events published by
/// ReEncryptionCommandHandler and consumed by DataReEncryptionSaga.
/// Each concrete subclass maps to one re-encryption operation type.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
[JsonDerivedType(typeof(RollbackAccountScanWorkflowSnapshotsEvent), nameof(RollbackAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(RollbackAccountRemediationsEvent), nameof(RollbackAccountRemediationsEvent))]
[JsonDerivedType(typeof(RollbackScanWorkflowSnapshotRemediationsEvent), nameof(RollbackScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionRollbackEvent : EventBusInternalMessage
{
    /// <summary>DataReEncryptionTask.Id </summary>
    public required string Id { get; set; }
}

/// <summary>
/// Request rollback of all ScanWorkflowDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RollbackAccountScanWorkflowSnapshotsEvent : ReEncryptionRollbackEvent;

/// <summary>
/// Request rollback of all RemediationDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RollbackAccountRemediationsEvent : ReEncryptionRollbackEvent;

/// <summary>
/// Request rollback of all ScanWorkflowDataTouch and RemediationDataTouch records
/// for a specific scan workflow within an account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RollbackScanWorkflowSnapshotRemediationsEvent : ReEncryptionRollbackEvent;
