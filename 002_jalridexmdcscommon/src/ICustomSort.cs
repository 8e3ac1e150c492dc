/*
 * Describes a sort as T2 keys plus directions and applies it to a T1 query, returning an ordered
 * query.
 */
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.common;

public interface ICustomSort<T1, T2>
{
    IEnumerable<T2> SortBy { get; }
    IEnumerable<SortingOrder> SortOrder { get; }

    IOrderedQueryable<T1> GetSortDefinition(IQueryable<T1> filter);
}
