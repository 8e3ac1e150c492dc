namespace jalridex.mdss.core.infrastructure;

public enum ObjectActionState
{
    NotApplied,
    Applied,
    /// <summary>
    /// Pinned at 3, so 2 is unused; Error is 4 and SanitizationSkipped 5.
    /// </summary>
    CannotBeApplied = 3,
    Error,
    SanitizationSkipped,
}
