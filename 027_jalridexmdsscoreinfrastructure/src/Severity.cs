namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Severity level; None is 0, then Critical 1 down to Low 4.
/// </summary>
public enum Severity
{ 
    None,
    Critical,
    High,
    Medium,
    Low,
    Unknown,
}
