namespace jalridex.mdcs.models;

/// <summary>
/// Sort direction for ordered results: ascending or descending.
/// </summary>
public enum SortingOrder
{
    Ascending,
    Descending
}
