/*
 * Reads and writes ScanInstance rows through ScanningDbContext. Reads use EF queries. Delete and
 * update run as set-based statements through tenant-aware extension helpers that receive the
 * tenant provider, and they return true only when at least one row changed.
 */
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanInstanceRepository : IScanInstanceRepository
{
    private ScanningDbContext _scanningDbContext;
    private ITenantProvider _tenantProvider;

    public ScanInstanceRepository(ScanningDbContext scanningDbContext, ITenantProvider tenantProvider)
    {
        _scanningDbContext = scanningDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<ScanInstance?> GetById(string scanInstanceId, CancellationToken cancellationToken = default)
    {
        // FindAsync checks the entities this context already tracks before it queries the
        // database, and the entity it returns stays tracked.
        return await _scanningDbContext.ScanInstances.FindAsync(new object[] { scanInstanceId }, cancellationToken);
    }

    public async Task<IEnumerable<ScanInstance>> GetAllByScanPoolId(string scanPoolId, CancellationToken cancellationToken = default)
    {
        // AsNoTracking returns detached instances, so changing them does not persist anything.
        return await _scanningDbContext.ScanInstances.AsNoTracking()
            .Where(si => object.Equals(si.ScanPoolId, scanPoolId))
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<ScanInstance>> GetAll(CancellationToken cancellationToken = default)
    {
        return await _scanningDbContext.ScanInstances.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(ScanInstance scanInstance, CancellationToken cancellationToken = default)
    {
        _scanningDbContext.ScanInstances.Add(scanInstance);
        // Add only stages the entity; SaveChangesAsync writes it, and any positive affected-row
        // count counts as success.
        return await _scanningDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(string scanInstanceId, CancellationToken cancellationToken = default)
    {
        // Runs as a direct delete without loading the entity; false means no row matched the id.
        return (await _scanningDbContext.ScanInstances
                .Where(b => b.Id == scanInstanceId)
                .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken)) > 0;
    }

    public async Task<bool> Update(
        string scanInstanceId,
        System.Linq.Expressions.Expression<Func<Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<ScanInstance>, Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<ScanInstance>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        // The caller supplies the SetProperty chain. The update runs in the database without
        // loading the entity, and false means no row matched the id.
        return (await _scanningDbContext.ScanInstances
                .Where(u => u.Id == scanInstanceId)
                .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken)) > 0;
    }
}
