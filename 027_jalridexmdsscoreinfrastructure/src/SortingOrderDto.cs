/*
 * Sort order; Asc and Desc alias the full names.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SortingOrderDto
{
    Ascending, Descending,
    Asc = Ascending, Desc = Descending
}
