using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Abstract base for all re-encryption Fanout command events published by
/// ReEncryptionCommandHandler and consumed by DataReEncryptionSaga.
/// Each concrete subclass maps to one re-encryption operation type.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
[JsonDerivedType(typeof(ReEncryptAccountScanWorkflowSnapshotsEvent), nameof(ReEncryptAccountScanWorkflowSnapshotsEvent))]
[JsonDerivedType(typeof(ReEncryptAccountRemediationsEvent), nameof(ReEncryptAccountRemediationsEvent))]
[JsonDerivedType(typeof(ReEncryptScanWorkflowSnapshotRemediationsEvent), nameof(ReEncryptScanWorkflowSnapshotRemediationsEvent))]
public abstract class ReEncryptionCommandEvent : EventBusInternalMessage
{
    /// <summary>DataReEncryptionTask.Id </summary>
    public required string Id { get; set; }

    /// <summary>Identifies the workflow/command this event belongs to</summary>
    public required string SagaId { get; set; }

    /// <summary>The external key ID, new key</summary>
    public required string NewKey { get; set; }
}

/// <summary>
/// Request re-encryption of all ScanWorkflowDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ReEncryptAccountScanWorkflowSnapshotsEvent : ReEncryptionCommandEvent;

/// <summary>
/// Request re-encryption of all RemediationDataTouch records for a specific account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ReEncryptAccountRemediationsEvent : ReEncryptionCommandEvent;

/// <summary>
/// Request re-encryption of all ScanWorkflowDataTouch and RemediationDataTouch records
/// for a specific scan workflow within an account.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ReEncryptScanWorkflowSnapshotRemediationsEvent : ReEncryptionCommandEvent;
