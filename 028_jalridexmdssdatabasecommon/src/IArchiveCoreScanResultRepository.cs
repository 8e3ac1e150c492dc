/*
 * Persistence contract for ArchiveScanResult rows: single and bulk insert, lookup by id, a paged
 * read of the rows under one scan result and parent, column updates through an EF Core
 * SetPropertyCalls expression (the form ExecuteUpdate accepts), and delete.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IArchiveCoreScanResultRepository
{
    Task<ArchiveScanResult?> GetById(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// start and count bound the page returned for one scan result and parent pair.
    /// </summary>
    Task<IEnumerable<ArchiveScanResult>> GetByScanResultIdAndParentId(string scanResultId, string parentId, int start, int count, CancellationToken cancellationToken = default);
    Task<bool> Add(ArchiveScanResult archiveScanResult, CancellationToken cancellationToken = default);
    Task<bool> AddRange(IEnumerable<ArchiveScanResult> archiveScanResults, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ArchiveScanResult>, SetPropertyCalls<ArchiveScanResult>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default);
}
