/*
 * Turns a list of sort fields and a matching list of directions into an ordered LINQ query over
 * File. The first distinct field starts the ordering through ApplyFirstSort, and each later one is
 * chained through ApplyContinuationSort. For keys read from the ScanResult navigation, both paths
 * put files without a ScanResult after the rest, whichever direction is chosen. DiscoveryStarted
 * descending is added as a final key unless the caller already listed it. A null or empty SortBy
 * gives DiscoveryStarted descending alone.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

public sealed class CustomFileSort : ICustomSort<File, FileSortOption>
{
    /// <summary>
    /// Keeps both sequences as given; they are enumerated again on each GetSortDefinition call.
    /// </summary>
    public CustomFileSort(IEnumerable<FileSortOption> sortBy,
        IEnumerable<SortingOrder> sortOrder)
    {
        SortBy = sortBy;
        SortOrder = sortOrder;
    }

    public IEnumerable<FileSortOption> SortBy { get; }
    public IEnumerable<SortingOrder> SortOrder { get; }

    /// <summary>
    /// Directions are matched to fields by position, including positions later skipped as
    /// duplicates. For example, SortBy [Result, ScanId, Result] with SortOrder [Asc] gives Result
    /// ascending (missing ScanResult last), then ScanId descending (no direction at index 1), skips
    /// the second Result, and ends with DiscoveryStarted descending.
    /// </summary>
    public IOrderedQueryable<File> GetSortDefinition(IQueryable<File> filter)
    {
        if (SortBy is null)
            return filter.OrderByDescending(f => f.DiscoveryStarted);

        var sortArr = SortBy.ToArray();
        // A null SortOrder is handled like an empty one, so every field falls back to descending.
        var directionArr = SortOrder?.ToArray() ?? Array.Empty<SortingOrder>();

        if (sortArr.Length == 0)
            return filter.OrderByDescending(f => f.DiscoveryStarted);

        HashSet<FileSortOption> seen = new();
        IOrderedQueryable<File>? sorted = null;

        for (var i = 0; i < sortArr.Length; i++)
        {
            var sortField = sortArr[i];
            // Any field past the end of SortOrder sorts descending by default.
            var sortDirection = i < directionArr.Length ? directionArr[i] : SortingOrder.Desc;
            // Only the first occurrence of a field counts, so its direction wins and the later one
            // is ignored.
            if (!seen.Add(sortField)) continue;

            sorted = sorted is null
                ? ApplyFirstSort(filter, sortField, sortDirection)
                : ApplyContinuationSort(sorted, sortField, sortDirection);
        }

        // Always add DiscoveryStarted desc as a final tie-breaker unless it was
        // already explicitly provided.
        if (!seen.Contains(FileSortOption.DiscoveryStarted))
            sorted = sorted!.ThenByDescending(f => f.DiscoveryStarted);

        // sorted cannot be null here, because sortArr is non-empty and the first field is always
        // new to seen, so the loop assigns it.
        return sorted!;
    }

    /// <summary>
    /// Starts the ordering with OrderBy. For ScanResult fields, the 1/0 key is always ascending, so
    /// the direction applies only to the real key that follows. An enum value not listed in the
    /// switch throws ArgumentOutOfRangeException.
    /// </summary>
    private static IOrderedQueryable<File> ApplyFirstSort(
        IQueryable<File> query, FileSortOption sortField, SortingOrder sortDirection)
    {
        // When the first field lives on ScanResult, files without a ScanResult are kept and
        // placed at the end, as on the continuation path.
        return sortField switch
        {
            FileSortOption.DiscoveryStarted => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.DiscoveryStarted)
                : query.OrderByDescending(f => f.DiscoveryStarted),

            FileSortOption.ScanId => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanId)
                : query.OrderByDescending(f => f.ScanId),

            FileSortOption.ProcessingState => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ProcessingState)
                : query.OrderByDescending(f => f.ProcessingState),

            FileSortOption.Result => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanResult == null ? 1 : 0).ThenBy(f => f.ScanResult!.ResultI)
                : query.OrderBy(f => f.ScanResult == null ? 1 : 0).ThenByDescending(f => f.ScanResult!.ResultI),

            FileSortOption.ScanAllResultI => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanResult == null ? 1 : 0).ThenBy(f => f.ScanResult!.ScanAllResultI)
                : query.OrderBy(f => f.ScanResult == null ? 1 : 0).ThenByDescending(f => f.ScanResult!.ScanAllResultI),

            FileSortOption.SandboxVerdict => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenBy(f => f.ScanResult!.SandboxVerdict)
                : query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenByDescending(f => f.ScanResult!.SandboxVerdict),

            FileSortOption.ScanResultICount => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenBy(f => f.ScanResult!.TotalDetections)
                : query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenByDescending(f => f.ScanResult!.TotalDetections),

            FileSortOption.VulnerabilityCount => sortDirection == SortingOrder.Asc
                ? query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenBy(f => f.ScanResult!.Vulnerabilities)
                : query.OrderBy(f => f.ScanResult == null ? 1 : 0)
                    .ThenByDescending(f => f.ScanResult!.Vulnerabilities),

            _ => throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null)
        };
    }

    /// <summary>
    /// Same fields and error case as ApplyFirstSort, but chained with ThenBy so earlier keys keep
    /// priority. The ScanResult keys are written as nullable values so ApplyThenByWithNullsLast can
    /// detect a missing ScanResult.
    /// </summary>
    private static IOrderedQueryable<File> ApplyContinuationSort(
        IOrderedQueryable<File> query, FileSortOption sortField, SortingOrder sortDirection)
    {
        switch (sortField)
        {
            case FileSortOption.DiscoveryStarted:
                return ApplyThenBy(query, f => f.DiscoveryStarted, sortDirection);

            case FileSortOption.ScanId:
                return ApplyThenBy(query, f => f.ScanId, sortDirection);

            case FileSortOption.ProcessingState:
                return ApplyThenBy(query, f => f.ProcessingState, sortDirection);

            // Fields that live on the nullable ScanResult navigation — null-safe sort.
            case FileSortOption.Result:
                // The enum is cast to int, so ordering follows the enum's underlying numeric
                // values.
                return ApplyThenByWithNullsLast(query,
                    f => f.ScanResult == null ? (int?)null : (int)f.ScanResult.ResultI, sortDirection);

            case FileSortOption.ScanAllResultI:
                return ApplyThenByWithNullsLast(query,
                    f => f.ScanResult == null ? (int?)null : (int)f.ScanResult.ScanAllResultI, sortDirection);

            case FileSortOption.SandboxVerdict:
                return ApplyThenByWithNullsLast(query,
                    f => f.ScanResult == null ? (SandboxVerdict?)null : f.ScanResult.SandboxVerdict, sortDirection);

            case FileSortOption.ScanResultICount:
                // A null TotalDetections on an existing ScanResult counts as 0. The key is
                // therefore null only when ScanResult is missing, and only those rows are pushed
                // last.
                return ApplyThenByWithNullsLast(query,
                    f => f.ScanResult == null ? (int?)null : (int?)(f.ScanResult.TotalDetections ?? (short)0), sortDirection);

            case FileSortOption.VulnerabilityCount:
                return ApplyThenByWithNullsLast(query,
                    f => f.ScanResult == null ? (int?)null : (int?)(f.ScanResult.Vulnerabilities ?? (short)0), sortDirection);

            default:
                throw new ArgumentOutOfRangeException(nameof(sortField), sortField, null);
        }
    }

    /// <summary>Null-safe continuation sort via two-step approach: the first step orders by a non-null
    /// proxy (1 = null, 0 = non-null) ascending so nulls always land last; the second step is the real key.</summary>
    private static IOrderedQueryable<File> ApplyThenByWithNullsLast<TKey>(
        IOrderedQueryable<File> query, System.Linq.Expressions.Expression<Func<File, TKey>> keySelector,
        SortingOrder sortDirection)
    {
        // The proxy must reuse the key's own parameter. A fresh parameter would leave
        // keySelector.Body referring to a parameter the new lambda does not declare.
        var param = keySelector.Parameters[0];
        // The proxy turns each row into 1 when the key is null and 0 otherwise. A file with no
        // ScanResult gets 1, and one with a ScanResult gets 0.
        var proxy = System.Linq.Expressions.Expression.Lambda<Func<File, int>>(
            System.Linq.Expressions.Expression.Condition(
                System.Linq.Expressions.Expression.Equal(keySelector.Body, System.Linq.Expressions.Expression.Constant(null, typeof(TKey))),
                System.Linq.Expressions.Expression.Constant(1),
                System.Linq.Expressions.Expression.Constant(0)),
            param);

        // The proxy is always ascending, so rows with a 0 come first and rows with a null key stay
        // last even when sortDirection is Desc.
        query = query.ThenBy(proxy);
        return sortDirection == SortingOrder.Asc
            ? query.ThenBy(keySelector)
            : query.ThenByDescending(keySelector);
    }

    /// <summary>
    /// Used for columns on File itself: one ThenBy step with no null proxy.
    /// </summary>
    private static IOrderedQueryable<File> ApplyThenBy<TKey>(
        IOrderedQueryable<File> query, System.Linq.Expressions.Expression<Func<File, TKey>> keySelector, SortingOrder sortDirection)
    {
        return sortDirection == SortingOrder.Asc
            ? query.ThenBy(keySelector)
            : query.ThenByDescending(keySelector);
    }
}
