/*
 * Declares storage for the files of scans. It offers paged, filtered listing, per-file update or
 * replacement, and counts and deletion per scan or per set of scans. It also pages through a
 * scan's files in a given processing state for retry. The type is written as models.File so it is
 * not confused with System.IO.File.
 */
using jalridex.mdcs.models;
using MongoDB.Driver;

namespace jalridex.mdcs.data.layer
{
    public interface IFileProvider
    {
        Task<IEnumerable<models.File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter, CancellationToken cancellationToken = default);
        Task<models.File> GetById(string id, CancellationToken cancellationToken = default);
        Task AddFile(models.File file, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByScanId(string scanId, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteAllFromMultipleScans(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        /// <summary>
        /// Update applies a MongoDB UpdateDefinition for partial changes, while Replace swaps in a
        /// whole document.
        /// </summary>
        Task<bool> Update(string fileId, UpdateDefinition<models.File> updateDefinition, CancellationToken cancellationToken = default);
        Task<models.File> GetTheSmallestFileInProgressByDiscoveryOrder(string scanId, CancellationToken cancellationToken = default);
        Task<long> GetPendingFilesCount(string scanId, CancellationToken cancellationToken = default);
        Task<long> GetTotalFilesCount(string scanId, CustomFileFilter customFileFilter = null, CancellationToken cancellationToken = default);
        Task<bool> Replace(string fileId, models.File replacement, CancellationToken cancellationToken = default);
        Task<bool> AnyFilesByHashAndPath(string filePath, string hash, CancellationToken cancellationToken = default);
        /// <summary>
        /// Pages default to 1000 files, ten times the file identity default.
        /// </summary>
        IAsyncEnumerable<IEnumerable<models.File>> GetAllPaginatedForRetry(string scanId, ProcessingState processingState, int pageSize = 1000, CancellationToken cancellationToken = default);
    }
}
