/*
 * Data access for scan workflow snapshots, the records tying a scan to a workflow. Reads use no
 * tracking, except GetById, which uses FindAsync. Add writes through SaveChangesAsync, while
 * Update and Delete change one row by Id through helpers that also receive the tenant provider.
 * Each write returns true when at least one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ScanWorkflowSnapshotRepository : IScanWorkflowSnapshotRepository
{
    private readonly WorkflowManagerDbContext _workflowManagerDbContext;
    private readonly ITenantProvider _tenantProvider;

    public ScanWorkflowSnapshotRepository(
        WorkflowManagerDbContext workflowManagerDbContext,
        ITenantProvider tenantProvider)
    {
        _workflowManagerDbContext = workflowManagerDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<ScanWorkflowSnapshot>> GetAll(CancellationToken cancellationToken = default)
    {
        // Reads the whole table, highest Id first, detached from the context.
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
        .AsNoTracking()
        .OrderByDescending(o => o.Id)
        .ToListAsync(cancellationToken);
    }

    public async Task<ScanWorkflowSnapshot?> GetById(string scanWorkflowSnapshotId, CancellationToken cancellationToken = default)
    {
        // Checks the entities the context already tracks before querying; returns null when the Id
        // is unknown.
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
        .FindAsync([scanWorkflowSnapshotId], cancellationToken);
    }

    public async Task<ScanWorkflowSnapshot?> GetRunningByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        // A StopTimestamp of 0 marks a snapshot with no stop time recorded. If several such
        // snapshots exist for the scan, the one with the highest Id is returned, and null is
        // returned when there are none.
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
            .AsNoTracking()
            .Where(s => s.ScanId == scanId && s.StopTimestamp == 0)
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<IEnumerable<ScanWorkflowSnapshot>> GetAllByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        // Returns every snapshot for the scan in no set order, or an empty list when there are
        // none.
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
            .AsNoTracking()
            .Where(s => s.ScanId == scanId)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(ScanWorkflowSnapshot scanWorkflowSnapshot, CancellationToken cancellationToken = default)
    {
        _workflowManagerDbContext.ScanWorkflowSnapshots.Add(scanWorkflowSnapshot);
        // Returns true only if SaveChangesAsync reports at least one entry written.
        return await _workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string scanWorkflowSnapshotId, Expression<Func<SetPropertyCalls<ScanWorkflowSnapshot>, SetPropertyCalls<ScanWorkflowSnapshot>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // Returns false when no snapshot with that Id was updated.
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
        .Where(s => s.Id == scanWorkflowSnapshotId)
        .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    public async Task<bool> Delete(string scanWorkflowSnapshotId, CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.ScanWorkflowSnapshots
        .Where(s => s.Id == scanWorkflowSnapshotId)
        .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }
}
