namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Moved through Sanitized are 0 to 4; Copied is pinned at 7, leaving 5 and 6 unused.
/// </summary>
public enum IdentityActionRemediationType
{
    Moved, Deleted, Renamed, TemporaryObject, Sanitized,
    /// <summary>
    /// Identity Referenced file was copied to another repo
    /// </summary>
    Copied = 7,
    Move = Moved,
    Delete = Deleted,
    CDRSanitized = Sanitized,
    General = 8,
}
