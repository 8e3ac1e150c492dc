namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Filters scans by their interval of creation.
/// </summary>
public sealed class ScanDateFilter
{
    /// <summary>
    /// Either bound may be null to leave that side of the range open.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
