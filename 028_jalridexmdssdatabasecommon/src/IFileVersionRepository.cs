/*
 * Contract for FileVersion rows: insert, fetch by id, find by version URL and hash with or without
 * a scan id, and update columns by id through a SetPropertyCalls expression.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IFileVersionRepository
{
    Task AddFileVersion(FileVersion fileVersion, CancellationToken cancellationToken = default);
    Task<FileVersion> GetById(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// This lookup and GetByUrlAndHash return nullable results, unlike GetById.
    /// </summary>
    Task<FileVersion?> GetByScanIdAndUrlAndHash(string scanId, string fileVersionUrl, string hash, CancellationToken cancellationToken = default);
    Task<FileVersion?> GetByUrlAndHash(string fileVersionUrl, string hash, CancellationToken cancellationToken = default);
    Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<FileVersion>, SetPropertyCalls<FileVersion>>> updateDefinition, CancellationToken cancellationToken = default);
}
