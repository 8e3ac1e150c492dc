namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Contains the pagination information regarding a map report
/// </summary>
public sealed class ScansPagination
{
    /// <summary>
    /// The index of the first case to consider
    /// </summary>
    public int StartIndex { get; set; }

    /// <summary>
    /// The number of cases to consider
    /// </summary>
    public int Count { get; set; } = int.MaxValue;
}
