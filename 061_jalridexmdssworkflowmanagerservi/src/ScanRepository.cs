/*
 * Stores and queries scans for the workflow manager. GetByEventFilter is the main read path: it
 * lets GetScanEventFilter narrow the query, applies the filter's sort, optionally pages the
 * result, and returns the page with a total count. Add writes through the change tracker, while
 * Update and Delete use set-based helpers that receive the tenant provider.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ScanRepository : IScanRepository
{
    private readonly WorkflowManagerDbContext _workflowManagerDbContext;
    private readonly ITenantProvider _tenantProvider;

    public ScanRepository(
        WorkflowManagerDbContext workflowManagerDbContext,
        ITenantProvider tenantProvider)
    {
        _workflowManagerDbContext = workflowManagerDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<Scan?> GetById(string scanId, CancellationToken cancellationToken = default)
    {
        // FindAsync returns an instance the context already tracks without querying the database;
        // otherwise it loads and tracks the row. It returns null if no row exists.
        return await _workflowManagerDbContext.Scans
        .FindAsync([scanId], cancellationToken);
    }

    public async Task<IEnumerable<Scan>> GetAllByWorkflowId(string workflowId, CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.Scans
            .AsNoTracking()
            .Where(s => Equals(s.WorkflowId, workflowId))
            .ToListAsync(cancellationToken);
    }

    public async Task<GetScanEventFilterResponse> GetByEventFilter(GetScanEventFilter getScanEventFilter, CancellationToken cancellationToken = default)
    {
        var query = _workflowManagerDbContext.Scans.AsNoTracking();
        var filter = getScanEventFilter.GetFilterDefinition(query);
        // Ordering is applied after filtering and before paging, so that Skip and Take work on a
        // defined order.
        var filterAndOrder = ((ICustomSort<Scan, ScanSortOption>)getScanEventFilter.ScanSortOrder).GetSortDefinition(filter);

        var pagination = getScanEventFilter.Pagination;

        IQueryable<Scan> paginationFilter;

        if (pagination == null)
        {
            // A split query makes EF Core load related collections with separate SQL statements
            // instead of one joined result.
            paginationFilter = filterAndOrder
                .AsSplitQuery();
        }
        else
        {
            paginationFilter = filterAndOrder
                .AsSplitQuery()
                .Skip(pagination.StartIndex)
                .Take(Math.Min(pagination.Count, 5000));
        }

        var scans = await paginationFilter.ToListAsync(cancellationToken);

        // With paging, the total counts the filtered query before sorting and paging, so a client
        // asking for 50 of 1200 matches gets a TotalCount of 1200. Without paging, the loaded list
        // already holds every match.
        long totalCount = pagination != null
            ? await filter.LongCountAsync(cancellationToken)
            : scans.Count;

        return new GetScanEventFilterResponse
        {
            Scans = scans,
            TotalCount = totalCount
        };
    }

    public async Task<bool> Add(Scan scan, CancellationToken cancellationToken = default)
    {
        _workflowManagerDbContext.Scans.Add(scan);
        return await _workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string scanId, Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.Scans
        .Where(s => s.Id == scanId)
        .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    public async Task<bool> Delete(string scanId, CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.Scans
        .Where(s => s.Id == scanId)
        .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }
}
