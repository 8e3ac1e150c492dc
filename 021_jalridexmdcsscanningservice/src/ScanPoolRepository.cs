/*
 * Reads and writes scan pools in the scanning database through Entity Framework Core. Reads other
 * than GetById use no-tracking queries. Add goes through SaveChangesAsync. Delete and Update run
 * set-based commands through extensions that take the tenant provider. Each write reports success
 * as a count of affected rows above zero.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanPoolRepository : IScanPoolRepository
{
    private readonly ScanningDbContext _scanningDbContext;
    private readonly ITenantProvider _tenantProvider;

    public ScanPoolRepository(ScanningDbContext scanningDbContext, ITenantProvider tenantProvider)
    {
        _scanningDbContext = scanningDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<ScanPool?> GetById(string scanPoolId, CancellationToken cancellationToken = default)
    {
        // FindAsync looks in the context's tracked entities before querying, and the result is
        // tracked.
        return await _scanningDbContext.ScanPools.FindAsync([scanPoolId], cancellationToken);
    }

    public async Task<ScanPool?> GetDefault(ScanInstanceType scanPoolType, CancellationToken cancellationToken = default)
    {
        // When several default pools share the type, ordering by Id descending returns the one
        // with the greatest Id; none gives null.
        return await _scanningDbContext.ScanPools
             .AsNoTracking()
             .OrderByDescending(o => o.Id)
             .FirstOrDefaultAsync(sp => sp.IsDefault == true && sp.ScanPoolType.Equals(scanPoolType), cancellationToken);
    }

    public async Task<IEnumerable<ScanPool>> GetAll(CancellationToken cancellationToken = default)
    {
        // Loads every row into a list with no filter.
        return await _scanningDbContext.ScanPools.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(ScanPool scanPool, CancellationToken cancellationToken = default)
    {
        _scanningDbContext.ScanPools.Add(scanPool);
        // False when the save affected no rows.
        return await _scanningDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(string scanPoolId, CancellationToken cancellationToken = default)
    {
        // An id matching no row affects zero rows and returns false.
        return await _scanningDbContext.ScanPools
            .Where(b => b.Id == scanPoolId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }

    public async Task<bool> Update(string scanPoolId, Expression<Func<SetPropertyCalls<ScanPool>, SetPropertyCalls<ScanPool>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // updateDefinition lists SetProperty calls applied to the row with this id; for example,
        // setting IsDefault on an unknown id affects zero rows and returns false.
        return await _scanningDbContext.ScanPools
            .Where(u => u.Id == scanPoolId)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }
}
