/*
 * Declares event types, each deriving from ReEncryptionRollbackEvent and each named after a
 * re-encryption participant. None adds fields or logic, so only the concrete class tells the
 * events apart, and any data they carry comes from the base type.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Per-participant rollback events. One type per participant in
/// <see cref="ReEncryptionParticipants.All"/>.
/// </summary>

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackRabbitMQHeadersEvent : ReEncryptionRollbackEvent
{
    /// <summary>
    /// The public parameterless constructor lets these types be created without arguments, as
    /// serializers and generic new() constraints require.
    /// </summary>
    public RollbackRabbitMQHeadersEvent() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackSsoEvent : ReEncryptionRollbackEvent
{
    public RollbackSsoEvent() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackLicenseEvent : ReEncryptionRollbackEvent
{
    public RollbackLicenseEvent() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackApiKeysEvent : ReEncryptionRollbackEvent
{
    public RollbackApiKeysEvent() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackTokensEvent : ReEncryptionRollbackEvent
{
    public RollbackTokensEvent() { }
}

/// <summary>
/// This type name adds the word Scan, which the key
/// ReEncryptionParticipants.AccountWorkflowSnapshots does not have, so the class name cannot be
/// built by joining "Rollback", the key and "Event".
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackAccountScanWorkflowSnapshotsEvent : ReEncryptionRollbackEvent
{
    public RollbackAccountScanWorkflowSnapshotsEvent() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackAccountRemediationsEvent : ReEncryptionRollbackEvent
{
    public RollbackAccountRemediationsEvent() { }
}

/// <summary>
/// Likewise, this name adds Scan to the key ReEncryptionParticipants.WorkflowSnapshotRemediations,
/// so any mapping from key to event type has to pair them explicitly.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public class RollbackScanWorkflowSnapshotRemediationsEvent : ReEncryptionRollbackEvent
{
    public RollbackScanWorkflowSnapshotRemediationsEvent() { }
}
