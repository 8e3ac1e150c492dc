using System.Linq.Expressions;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Class representing a custom scan sort
/// </summary>
/// <param name="sortBy"></param>
/// <param name="sortOrder"></param>
public sealed class CustomScanSort(IEnumerable<ScanSortOption> sortBy, IEnumerable<SortingOrder> sortOrder)
    : ICustomSort<Scan, ScanSortOption>
{
    /// <summary>
    /// Represents a collection of sorting options used for organizing scans.
    /// </summary>
    /// <remarks>The <see cref="SortBy"/> property defines the fields by which scans can be sorted. This
    /// collection may be empty, in which case the default sorting by start time is applied.</remarks>
    public IEnumerable<ScanSortOption> SortBy { get; } = sortBy;

    /// <summary>
    /// Gets the order in which the sorting should be applied.
    /// </summary>
    public IEnumerable<SortingOrder> SortOrder { get; } = sortOrder;

    /// <summary>
    /// Applies the sorting definition to the given query and returns the ordered results.
    /// </summary>
    /// <param name="filter">The query to which the sorting should be applied.</param>
    /// <returns>An ordered query containing the sorted results.</returns>
    IOrderedQueryable<Scan> ICustomSort<Scan, ScanSortOption>.GetSortDefinition(IQueryable<Scan> filter)
    {
        // A null SortBy and an empty SortBy both sort by StartTime descending.
        if (SortBy == null)
        {
            // by default we will sort in descending mode by start time
            return filter.OrderByDescending(scan => scan.StartTime);
        }

        var sortDefinitions = SortBy.ToArray();  // Convert sortField to Array
        // A null SortOrder counts as no directions, so every field falls back to descending.
        var sortDirections = SortOrder?.ToArray() ?? [];  // Convert sortDirection to Array

        if (sortDefinitions.Length == 0)
        {
            // Default sort by StartTime descending
            return filter.OrderByDescending(scan => scan.StartTime);
        }

        var processedFields = new HashSet<ScanSortOption>();
        IOrderedQueryable<Scan> orderedQuery = null;

        for (var i = 0; i < sortDefinitions.Length; i++)
        {
            var field = sortDefinitions[i];
            // Directions pair with fields by position; fields beyond the direction list sort
            // descending. For example sortBy [Name, WorkflowId] with order [Ascending] gives Name
            // ascending, then WorkflowId descending.
            var direction = i < sortDirections.Length ? sortDirections[i] : SortingOrder.Descending;

            // Only the first occurrence of a field counts, and its position consumes its
            // direction; a later duplicate is dropped together with its direction.
            if (!processedFields.Add(field)) // Skip duplicate fields
                continue;

            // The first kept field starts the ordering with OrderBy; later fields must use ThenBy
            // so earlier keys are not replaced.
            orderedQuery = orderedQuery == null
                ? ApplyFirstSort(filter, field, direction)
                : ApplyContinuationSort(orderedQuery, field, direction);
        }

        // If StartTime wasn't among the sort fields, add StartTime sorting as the final fallback
        if (!processedFields.Contains(ScanSortOption.StartTime))
        {
            // Appending StartTime as the last key breaks ties between equal names or workflow ids,
            // so the order between pages stays stable. For example sortBy [Name] sorts by Name
            // descending, then StartTime descending.
            orderedQuery = orderedQuery.ThenByDescending(scan => scan.StartTime);
        }

        return orderedQuery;
    }

    /// <summary>
    /// Applies an initial sorting to a query based on the specified sort field and direction.
    /// </summary>
    /// <remarks>The method uses the specified sort field to determine the property by which the results
    /// should be ordered, and applies the given direction to fine-tune the result.</remarks>
    /// <param name="query">The source queryable collection to be sorted.</param>
    /// <param name="sortField">The property by which to sort the query. Must be a valid <see cref="ScanSortOption"/> value.</param>
    /// <param name="sortDirection">The direction in which to sort the query, typically ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{Scan}"/> representing the sorted query.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if sortField has value different then ScanSortOption</exception>
    private static IOrderedQueryable<Scan> ApplyFirstSort(IQueryable<Scan> query, ScanSortOption sortField,
        SortingOrder sortDirection)
    {
        // The switch throws only for a value cast to the enum that is not one of the three defined
        // options.
        return sortField switch
        {
            ScanSortOption.StartTime => sortDirection == SortingOrder.Ascending
                ? query.OrderBy(f => f.StartTime)
                : query.OrderByDescending(f => f.StartTime),
            ScanSortOption.Name => sortDirection == SortingOrder.Ascending
                ? query.OrderBy(f => f.Name)
                : query.OrderByDescending(f => f.Name),
            ScanSortOption.WorkflowId => sortDirection == SortingOrder.Ascending
                ? query.OrderBy(f => f.WorkflowId)
                : query.OrderByDescending(f => f.WorkflowId),
            _ => throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null)
        };
    }

    /// <summary>
    /// Applies a continuation sort to an already sorted query based on the specified sort field and direction.
    /// </summary>
    /// <param name="query">The already sorted query to apply additional sorting to.</param>
    /// <param name="sortField">The property by which to additionally sort the query. Must be a valid <see cref="ScanSortOption"/> value.</param>
    /// <param name="sortDirection">The direction in which to sort additionally the query, typically ascending or descending.</param>
    /// <returns>An <see cref="IOrderedQueryable{Scan}"/> representing the additionally sorted query.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if sortField has value different then ScanSortOption</exception>
    private static IOrderedQueryable<Scan> ApplyContinuationSort(IOrderedQueryable<Scan> query, ScanSortOption sortField,
        SortingOrder sortDirection)
    {
        return sortField switch
        {
            ScanSortOption.StartTime => ApplyThenBy(query, f => f.StartTime, sortDirection),
            ScanSortOption.Name => ApplyThenBy(query, f => f.Name, sortDirection),
            ScanSortOption.WorkflowId => ApplyThenBy(query, f => f.WorkflowId, sortDirection),
            _ => throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null)
        };
    }

    /// <summary>
    /// Applies a "ThenBy" sorting operation to an already ordered query based on the specified sort direction.
    /// </summary>
    /// <remarks>This method allows for additional sorting on an already ordered query, either in ascending
    /// or descending order, based on the specified key selector and sort direction.</remarks>
    /// <typeparam name="TKey">The type of the key used for sorting.</typeparam>
    /// <param name="query">The ordered query to which the sorting operation will be applied.</param>
    /// <param name="keySelector">A function to extract the sort key from an element.</param>
    /// <param name="sortDirection">Specifies whether the sorting should be ascending or descending.</param>
    /// <returns>An ordered query that reflects the secondary sorting.</returns>
    private static IOrderedQueryable<Scan> ApplyThenBy<TKey>(IOrderedQueryable<Scan> query,
        Expression<Func<Scan, TKey>> keySelector, SortingOrder sortDirection)
    {
        // Any direction other than Ascending sorts descending.
        return sortDirection == SortingOrder.Ascending
            ? query.ThenBy(keySelector)
            : query.ThenByDescending(keySelector);
    }
}
