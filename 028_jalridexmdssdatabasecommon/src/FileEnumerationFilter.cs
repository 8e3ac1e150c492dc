/*
 * Holds paging settings and a filter and sort for a file listing. The sort is fixed at
 * construction; the other settings stay changeable.
 */
namespace jalridex.mdss.database.common;

public sealed class FileEnumerationFilter(
    int startIndex,
    int count,
    CustomFileFilter customFileFilter,
    CustomFileSort customFileSort)
{
    public int StartIndex { get; set; } = startIndex;
    public int Count { get; set; } = count;
    public CustomFileFilter? CustomFileFilter { get; set; } = customFileFilter;

    public CustomFileSort CustomFileSort { get; } = customFileSort;
}
