/*
 * Stores and reads archive scan result rows through the files database context. Reads either look
 * up one row by key or page through the rows that share a scan result and a parent, in Id order.
 * Inserts go through the context's change tracker and SaveChangesAsync. Updates and deletes run as
 * set-based statements filtered on Id and are also given the tenant provider. Each write returns
 * true when at least one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class ArchiveCoreScanResultRepository : IArchiveCoreScanResultRepository
{
    private readonly FilesDbContext _filesDbContext;
    private readonly ITenantProvider _tenantProvider;

    public ArchiveCoreScanResultRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
    {
        _filesDbContext = objectsDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<ArchiveScanResult?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // FindAsync can return an entity this context already tracks without querying, and it
        // yields null when no row has the key.
        return await _filesDbContext.ArchiveScanResults.FindAsync(new object[] { id }, cancellationToken);
    }

    public async Task<IEnumerable<ArchiveScanResult>> GetByScanResultIdAndParentId(string scanResultId, string parentId,
        int start, int count, CancellationToken cancellationToken = default)
    {
        // AsNoTracking means edits to the returned items are not saved by a later
        // SaveChangesAsync. Ordering by Id keeps Skip and Take pages stable: for example, start 20
        // and count 10 return the 21st to 30th rows.
        return await _filesDbContext.ArchiveScanResults.AsNoTracking().Where(a =>
            object.Equals(parentId, a.ParentId) && object.Equals(scanResultId, a.ScanResultId))
            .OrderBy(a => a.Id)
            .Skip(start)
            .Take(count)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(ArchiveScanResult archiveScanResult, CancellationToken cancellationToken = default)
    {
        _filesDbContext.ArchiveScanResults.Add(archiveScanResult);
        // SaveChangesAsync writes every change pending in the shared context, not only this
        // entity, so true can come from other pending changes.
        return await _filesDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> AddRange(IEnumerable<ArchiveScanResult> archiveScanResults, CancellationToken cancellationToken = default)
    {
        _filesDbContext.ArchiveScanResults.AddRange(archiveScanResults);
        return await _filesDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ArchiveScanResult>, SetPropertyCalls<ArchiveScanResult>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        return await _filesDbContext.ArchiveScanResults.Where(o => o.Id == id)
                   .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    public async Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default)
    {
        return await _filesDbContext.ArchiveScanResults.Where(o => o.Id == scanResultId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }
}
