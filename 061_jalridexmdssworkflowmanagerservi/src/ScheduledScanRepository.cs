/*
 * Persists scheduled scans and answers queries over them. Callers can pass a raw predicate to
 * GetAllByFilter, or pass a GetScheduledScanEventFilter to GetByEventFilter, which builds the
 * query itself and returns results ordered by Id. Writes add one schedule via SaveChangesAsync,
 * delete a set of schedules by Id, or update one schedule by Id, and the bulk helpers receive the
 * tenant provider.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class ScheduledScanRepository : IScheduledScanRepository
{
    private readonly WorkflowManagerDbContext _workflowManagerDbContext;
    private readonly ITenantProvider _tenantProvider;

    public ScheduledScanRepository(
        WorkflowManagerDbContext workflowManagerDbContext,
        ITenantProvider tenantProvider)
    {
        _workflowManagerDbContext = workflowManagerDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<ScheduledScan?> GetById(string scheduleScanId, CancellationToken cancellationToken = default)
    {
        // FindAsync returns an already tracked instance without a database round trip; it returns
        // null when no schedule has that Id.
        return await _workflowManagerDbContext.ScheduledScans
        .FindAsync([scheduleScanId], cancellationToken);
    }

    public async Task<IEnumerable<ScheduledScan>> GetAllByFilter(Expression<Func<ScheduledScan, bool>> filterDefinition, CancellationToken cancellationToken = default)
    {
        // The results stay tracked, so callers can change them and save them through the same
        // context.
        return await _workflowManagerDbContext.ScheduledScans
            .Where(filterDefinition)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<ScheduledScan?>> GetByEventFilter(GetScheduledScanEventFilter getScheduledScanEventFilter, CancellationToken cancellationToken = default)
    {
        var query = _workflowManagerDbContext.ScheduledScans.AsNoTracking();
        var filterDefinition = getScheduledScanEventFilter.GetFilterDefinition(query);

        // Unlike GetAllByFilter, this read is not tracked and is ordered by Id ascending, so
        // repeated calls return rows in the same order.
        return await filterDefinition.OrderBy(s => s.Id).ToListAsync(cancellationToken);
    }

    public async Task<bool> AddScanSchedule(ScheduledScan scheduleScan, CancellationToken cancellationToken = default)
    {
        _workflowManagerDbContext.ScheduledScans.Add(scheduleScan);
        return await _workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> DeleteScanSchedules(IEnumerable<string> scheduleScanIds, CancellationToken cancellationToken = default)
    {
        // Returns true if any of the given Ids matched a row that was deleted. An empty Id list
        // matches no rows, so the result is false.
        return await _workflowManagerDbContext.ScheduledScans
        .Where(s => scheduleScanIds.Contains(s.Id))
        .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }

    public async Task<bool> Update(string scheduleScanId, Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // updateDefinition is applied to the single row with that Id; false means no row was
        // changed.
        return await _workflowManagerDbContext.ScheduledScans
        .Where(u => u.Id == scheduleScanId)
        .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;

    }
}
