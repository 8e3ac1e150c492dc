/*
 * Stores and reads FileVersion rows through FilesDbContext. Inserts are saved at once. Lookups run
 * untracked, load the related ScanResult, and return the row with the greatest Id when several
 * rows match. Updates run as one filtered statement by Id that is also given the tenant provider.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore.Query;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class FileVersionRepository : IFileVersionRepository
{
    private readonly FilesDbContext objectDbContext;
    private readonly ITenantProvider _tenantProvider;
    public FileVersionRepository(FilesDbContext objectDbContext, ITenantProvider tenantProvider)
    {
        this.objectDbContext = objectDbContext;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// The Task from SaveChangesAsync is returned without awaiting. The save also writes any other
    /// changes already pending on this shared context.
    /// </summary>
    public Task AddFileVersion(FileVersion fileVersion, CancellationToken cancellationToken = default)
    {
        objectDbContext.FileVersions.Add(fileVersion);
        return objectDbContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no row has this Id. Because of AsNoTracking, changes made to the returned
    /// object are not picked up by a later SaveChangesAsync.
    /// </summary>
    public async Task<FileVersion> GetById(string id, CancellationToken cancellationToken = default)
    {
        return await objectDbContext.FileVersions
            .AsNoTracking()
            .Include(v => v.ScanResult)
             .OrderByDescending(o => o.Id)
             .FirstOrDefaultAsync(f => Equals(id, f.Id), cancellationToken);
    }

    /// <summary>
    /// All three values must match. Id is a string, so "greatest" follows text order: "9" sorts
    /// after "10".
    /// </summary>
    public async Task<FileVersion?> GetByScanIdAndUrlAndHash(string scanId, string fileVersionUrl, string hash, CancellationToken cancellationToken = default)
    {
        return await objectDbContext.FileVersions
                .AsNoTracking()
                .Include(v => v.ScanResult)
                .Where(v => Equals(v.ScanId, scanId) && Equals(v.Url, fileVersionUrl) && Equals(v.Hash, hash))
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The same lookup without the scan filter, so the result can belong to any scan that saw this
    /// URL and hash.
    /// </summary>
    public async Task<FileVersion?> GetByUrlAndHash(string fileVersionUrl, string hash, CancellationToken cancellationToken = default)
    {
        return await objectDbContext.FileVersions
                .AsNoTracking()
                .Include(v => v.ScanResult)
                .Where(v => Equals(v.Url, fileVersionUrl) && Equals(v.Hash, hash))
                .OrderByDescending(o => o.Id)
                .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Sends the filter and the SetPropertyCalls expression to ExecuteAuditedUpdateAsync without
    /// loading the entity. The result is false when the returned count is zero, for example when no
    /// row has this Id.
    /// </summary>
    public async Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<FileVersion>, SetPropertyCalls<FileVersion>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var result = await objectDbContext.FileVersions
            .Where(o => o.Id == objectId)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);

        return result > 0;
    }
}
