namespace jalridex.mdss.core.infrastructure;

public enum ObjectIdentityType
{
    Original,
    /// <summary>
    /// CdrSanitized is 1; 2 and 3 are unused because CdrOriginal is pinned at 4.
    /// </summary>
    CdrSanitized,
    /// <summary>
    /// Denotes a file identity that was cleaned/restored/rolledback/reverted back to the <see cref="Original"/> file identity.
    /// For Example: When performing a Sanitized then Delete file remediation, the initial Original file identity is converted to <see cref="CdrSanitized"/> then reverted to Original identity, before being removed with action "SoftDelete".
    /// </summary>
    CdrOriginal = 4,

    /// <summary>
    /// Counts on from CdrOriginal: CdrDeleted 5, RollbackToOriginal 6, CdrCopied 7, CdrMoved 8.
    /// </summary>
    CdrDeleted,
    RollbackToOriginal,

    /// <summary>
    /// Identity representing a file that was a result of moving the original file we scanned with PolicyAction CopyIdentityAndMove
    /// </summary>
    CdrCopied,

    /// <summary>
    /// Identity representing a file that was a result of moving the original file we scanned with PolicyAction MoveIdentity
    /// </summary>
    CdrMoved,

    /// <summary>
    /// Pinned at 99, clear of the counted values.
    /// </summary>
    TemporaryObject = 99,
    Default = Original,
    CDRBlock = CdrSanitized,
    NativeOffice = 2,
    CDRContents = 3,
    Deleted = CdrDeleted,
    AutoAnalysis = 10,
}
