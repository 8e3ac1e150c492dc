/*
 * Carries a filter string and its FilterType as one value-compared record.
 */
namespace jalridex.mdss.storages;

public sealed record StorageFilter(string Filter, FilterType FilterType)
{
    /// <summary>
    /// Init-only, so only initializers or with-expressions can replace it.
    /// </summary>
    public string Filter { get; init; } = Filter;
    public FilterType FilterType { get; init; } = FilterType;
};
