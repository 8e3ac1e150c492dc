/*
 * Contract for File rows: paged, filtered and sorted listing; lookups by id, path and hash, scan
 * and object identity; column updates through SetPropertyCalls expressions; counts and statistics
 * projections; and paged deletion and partition cleanup. Listing and counting take an
 * includeFileVersions flag. The two IAsyncEnumerable methods produce files page by page, one
 * IEnumerable per element, so a caller can walk a large scan with await foreach instead of holding
 * every row at once.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IFileRepository
{
    Task<IEnumerable<File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter, bool includeFileVersions = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// Each element of the async stream is one page of files matching the filter.
    /// </summary>
    IAsyncEnumerable<IEnumerable<File>> GetPaginatedFilesIteration(FileEnumerationFilter fileEnumerationFilter, bool includeFileVersions = false, CancellationToken cancellationToken = default);
    Task<File> GetById(string id, CancellationToken cancellationToken = default);
    Task<File> GetByIdWithFileVersions(string id, CancellationToken cancellationToken = default);
    Task<IEnumerable<File>> GetAllbyObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File> GetByPathAndHash(string filePath, string hash, CancellationToken cancellationToken = default);
    Task<File> GetByScanIdAndPathAndHash(string scanId, string filePath, string hash, CancellationToken cancellationToken = default);
    Task AddFile(File file, CancellationToken cancellationToken = default);
    /// <summary>
    /// objectId names the row whose columns the expression sets; RepositoryCacheExtensions builds
    /// such expressions for write-back from a cached File.
    /// </summary>
    Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<File>, SetPropertyCalls<File>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> AnyFilesByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File> GetFileByScanIdAndObjectIdentityId(string scanId, string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File> GetLastFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = default);
    Task<bool> AnyPendingFiles(string scanId, CancellationToken cancellationToken = default);
    Task<long> GetTotalFilesCount(CustomFileFilter customFileFilter, bool includeFileVersions, CancellationToken cancellationToken = default);
    Task<long> GetTotalFilesCountByScanId(string scanId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Pages default to 1000 files each; scanId limits the stream to a single scan.
    /// </summary>
    IAsyncEnumerable<IEnumerable<File>> GetFailedFilesPaginatedForReprocess(string scanId, int pageSize = 1000, CancellationToken cancellationToken = default);
    /// <summary>
    /// Snapshot bounds are passed as long timestamps, not DateTime, and cancellationToken has no
    /// default here, so every call has to supply one.
    /// </summary>
    Task<RemediationsStatisticsProjection> ComputeRemediationsStatisticsProjection(string scanId, string snapshotId, long snapshotStartTimestamp, long snapshotStopTimestamp, CancellationToken cancellationToken);
    Task<long> GetRemediatedFiles(string scanId, CancellationToken cancellationToken);
    Task<DailyScanStatsProjection> GetDailyScanStatsProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a predicate plus scanId and works through the matches in pages of pageSize rows, 1000
    /// by default.
    /// </summary>
    Task<bool> DeletePaginated(Expression<Func<File, bool>> filterDefinition, string scanId, int pageSize = 1000, CancellationToken cancellationToken = default);
    /// <summary>
    /// The int result is a count, and the cutoff is a DateTime compared against partition age.
    /// </summary>
    Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default);
    /// <summary>
    /// progressValue is a short; the bool result tells the caller whether the conditional update
    /// was reported as done.
    /// </summary>
    Task<bool> UpdateProgressUploadIfLessThan100(string fileId, short progressValue, CancellationToken cancellationToken = default);
}
