namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How to remediate files. Configured per Remediation.
/// <see cref="NotApplicable"/> is meant to be used only for <see cref="RemediationType.DeleteEmptyFoldersRemediation"/>.
/// </summary>
public enum RemediationHandlingType
{
    /// <summary>
    /// Delete is 0, so default(RemediationHandlingType) is Delete.
    /// </summary>
    Delete, Move, Copy, Keep, NotApplicable = 999,
    AcknowledgeOnly = Keep,
    None = NotApplicable,
    CreateSanitizedCopy = 4,
    Notify,
    Skip,
    // Names the workflow manager (061) uses.
    BestEffort = Keep, MoveFile = Move, MoveRemediation = Move, RelocateToSpecificLocation = Move, Quarantine = Move,
    CopyFile = Copy, CopyRemediation = Copy, CreateCopyToSpecificLocation = Copy, PassThrough = Keep,
    Unknown = 100, Block,
}
