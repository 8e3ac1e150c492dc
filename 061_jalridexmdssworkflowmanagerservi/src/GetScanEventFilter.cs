/*
 * Builds the LINQ query for searching scans. Each property that is set adds one predicate
 * expression to a list, and GetFilterDefinition chains those predicates onto the supplied
 * IQueryable as successive Where calls, so all active criteria must hold together. Collection
 * criteria become set-membership tests, dates become inclusive ranges, and the name becomes a
 * case-insensitive substring match with its wildcard characters escaped. Nothing runs against the
 * database here: ScanRepository later adds ScanSortOrder and Pagination to the same query and
 * executes it.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanEventFilter
{
    public IEnumerable<string>? ScanId { get; init; }
    public string? Name { get; init; }
    public IEnumerable<ScanType>? ScanType { get; init; }
    public IEnumerable<DiscoveryState>? DiscoveryState { get; init; }
    public IEnumerable<ScanningState>? ScanningState { get; init; }
    public string? StorageId { get; init; }
    public IEnumerable<string>? StorageIds { get; init; }
    public IEnumerable<string>? ScanPartition { get; init; }
    public ScanDateFilter? ScanStart { get; init; }
    public ScanDateFilter? ScanFinish { get; init; }
    public string? WorkflowId { get; init; }
    public RealTimeHandlingType? RealTimeHandlingType { get; init; }
    public ScansPagination? Pagination { get; init; }
    /// <summary>
    /// Default ordering when a caller sets none: newest StartTime first.
    /// </summary>
    public CustomScanSort ScanSortOrder { get; init; } = new(
        sortBy: [ScanSortOption.StartTime],
        sortOrder: [SortingOrder.Descending]
    );
    /// <summary>
    /// Returns the input query narrowed by every criterion that is set, or the query unchanged when
    /// all properties are null or empty. The order in which predicates are appended does not change
    /// the result, because they are combined by AND.
    /// </summary>
    public IQueryable<Scan> GetFilterDefinition(IQueryable<Scan> filter)
    {
        var filterDefinition = new List<Expression<Func<Scan, bool>>>();

        if (Name != null)
        {
            // Sanitize wildcards to prevent pattern manipulation in ILIKE queries
            var sanitizedName = SanitizeLikePattern(Name);
            // Matches a substring while ignoring case: a Name of "a_b" becomes the pattern
            // "%a\_b%", so the underscore matches only itself rather than any single character.
            filterDefinition.Add(s => EF.Functions.ILike(s.Name, $"%{sanitizedName}%"));
        }

        if (StorageId != null)
        {
            filterDefinition.Add(scan => scan.StorageId == StorageId);
        }

        if (StorageIds.AnyAndNotNull())
        {
            // Copying into a list gives the expression a concrete collection that the provider can
            // translate into an IN list of values.
            var storageIds = StorageIds.ToList();
            filterDefinition.Add(scan => storageIds.Contains(scan.StorageId));
        }

        if (WorkflowId != null)
        {
            // The null check keeps the predicate valid when the navigation is unset. A scan
            // matches when any one of its snapshots carries the requested WorkflowId.
            filterDefinition.Add(s =>
                s.ScanWorkflowSnapshots != null &&
                s.ScanWorkflowSnapshots.Any(x => x.WorkflowId == WorkflowId));
        }

        if (RealTimeHandlingType.HasValue)
        {
            filterDefinition.Add(s => s.RealTimeHandlingType == RealTimeHandlingType);
        }

        AppendScanIdFilter(filterDefinition);
        AppendScanTypeFilter(filterDefinition);
        AppendDiscoveryStateFilter(filterDefinition);
        AppendScanningStateFilter(filterDefinition);
        AppendScanStartFilter(filterDefinition);
        AppendScanFinishFilter(filterDefinition);
        AppendScanPartitionFilter(filterDefinition);

        foreach (var definition in filterDefinition)
        {
            filter = filter.Where(definition);
        }

        return filter;
    }

    private void AppendScanIdFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (ScanId.AnyAndNotNull())
        {
            var scanIds = ScanId.ToList();
            // Every list criterion follows the same pattern: it is skipped when AnyAndNotNull is
            // false for it, and otherwise becomes a membership test on one column.
            filterList.Add(x => scanIds.Contains(x.Id));
        }
    }

    private void AppendScanTypeFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (ScanType.AnyAndNotNull())
        {
            var scanTypes = ScanType.ToList();
            filterList.Add(x => scanTypes.Contains(x.ScanType));
        }
    }

    private void AppendScanningStateFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (ScanningState.AnyAndNotNull())
        {
            var scanningStates = ScanningState.ToList();
            filterList.Add(x => scanningStates.Contains(x.ScanningState));
        }
    }

    private void AppendDiscoveryStateFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (DiscoveryState.AnyAndNotNull())
        {
            var discoveryStates = DiscoveryState.ToList();
            filterList.Add(x => discoveryStates.Contains(x.DiscoveryState));
        }
    }

    private void AppendScanStartFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        // A ScanStart whose two dates are both null adds no predicate. When a bound is present it
        // is inclusive.
        if (ScanStart == null) { return; }

        if (ScanStart.StartDate != null && ScanStart.EndDate != null)
        {
            filterList.Add(
                scan => scan.StartTime >= ScanStart.StartDate && scan.StartTime <= ScanStart.EndDate
                );
        }
        else if (ScanStart.StartDate != null)
        {
            filterList.Add(scan => scan.StartTime >= ScanStart.StartDate);
        }
        else if (ScanStart.EndDate != null)
        {
            filterList.Add(scan => scan.StartTime <= ScanStart.EndDate);
        }
    }

    private void AppendScanFinishFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (ScanFinish == null) { return; }

        if (ScanFinish.StartDate != null && ScanFinish.EndDate != null)
        {
            filterList.Add(
                scan => scan.StopTime >= ScanFinish.StartDate && scan.StopTime <= ScanFinish.EndDate
                );
        }
        else if (ScanFinish.StartDate != null)
        {
            filterList.Add(scan => scan.StopTime >= ScanFinish.StartDate);
        }
        else if (ScanFinish.EndDate != null)
        {
            // Rows whose StopTime is DateTime.MinValue are left out, since that value is below any
            // EndDate and would otherwise always pass the upper-bound test.
            filterList.Add(scan => scan.StopTime != DateTime.MinValue && scan.StopTime <= ScanFinish.EndDate);
        }
    }

    private void AppendScanPartitionFilter(List<Expression<Func<Scan, bool>>> filterList)
    {
        if (ScanPartition.AnyAndNotNull())
        {
            var scanPartitions = ScanPartition.ToList();
            filterList.Add(x => scanPartitions.Contains(x.ScanPartition));
        }
    }

    // Escape LIKE wildcards to prevent pattern manipulation
    private static string SanitizeLikePattern(string input)
    {
        // Backslash is doubled first, so the backslashes added by the later replacements are not
        // escaped a second time; for example, "50%" becomes "50\%".
        return input
            .Replace("\\", "\\\\")
            .Replace("%", "\\%")
            .Replace("_", "\\_")
            .Replace("[", "\\[");
    }
}
