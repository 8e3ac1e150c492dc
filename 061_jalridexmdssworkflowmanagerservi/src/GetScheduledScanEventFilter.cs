/*
 * Turns optional criteria on scheduled scans into a narrowed IQueryable. GetFilterDefinition
 * builds one predicate for each criterion that was supplied and asks AppendIdFilter to add one OR
 * of the requested ids. It then applies each predicate with its own Where, so a scan must satisfy
 * all of them.
 */
using System.Linq.Expressions;

using LinqKit;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal class GetScheduledScanEventFilter()
{
    public IEnumerable<string>? ScheduledScanId { get; init; }
    public string? WorkflowId { get; init; }
    public string? StorageId { get; init; }
    public IEnumerable<string>? StorageIds { get; init; }

    public IQueryable<ScheduledScan> GetFilterDefinition(IQueryable<ScheduledScan> filter)
    {
        var filterList = new List<Expression<Func<ScheduledScan, bool>>>();

        if (WorkflowId != null)
        {
            filterList.Add(scan => scan.WorkflowId == WorkflowId);
        }

        if (StorageId != null)
        {
            filterList.Add(scan => scan.StorageId == StorageId);
        }

        if (StorageIds != null)
        {
            // Copied to a list so the query holds a fixed set of ids; a StorageIds that is empty
            // but not null matches no scan.
            var storageIds = StorageIds.ToList();
            filterList.Add(scan => storageIds.Contains(scan.StorageId));
        }

        AppendIdFilter(filterList);

        foreach (var predicate in filterList)
        {
            filter = filter.Where(predicate);
        }

        return filter;
    }

    private void AppendIdFilter(List<Expression<Func<ScheduledScan, bool>>> filterList)
    {
        if (ScheduledScanId is null || !ScheduledScanId.Any())
        {
            return;
        }

        // Example: ids a, b, a become a, b and build x.Id == a OR x.Id == b, so duplicates add no
        // extra terms.
        var ids = ScheduledScanId.Distinct().ToList();
        Expression<Func<ScheduledScan, bool>> filter = x => object.Equals(x.Id, ids.FirstOrDefault());
        foreach (var id in ids.Skip(1))
        {
            filter = filter.Or(x => object.Equals(x.Id, id));
        }

        filterList.Add(filter);
    }
}
