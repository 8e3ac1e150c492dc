namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Sort fields and their directions, paired by position.
/// </summary>
[Serializable]
public sealed class CustomScanSortDto(IEnumerable<ScanSortOptionDto> sortBy, IEnumerable<SortingOrderDto> sortOrder)
{
    public IEnumerable<ScanSortOptionDto> SortBy { get; } = sortBy;
    public IEnumerable<SortingOrderDto> SortOrder { get; } = sortOrder;
}
