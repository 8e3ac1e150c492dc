/*
 * Sort direction for filters; Ascending is the zero default.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SortDirectionFilter
{
    Ascending,
    Descending,
}
