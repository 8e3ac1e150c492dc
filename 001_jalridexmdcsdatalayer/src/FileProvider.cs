/*
 * Reads, counts, writes and deletes scan file records in the "files" collection by handing MongoDB
 * driver filter, sort and update definitions to the injected IDatabase. The public methods build
 * these from small private static helpers. Most queries are scoped to one scan id and, where
 * asked, to a processing state or a caller-supplied CustomFileFilter. Only AddFile goes through
 * the retry policy from IGenericProviderRetryPolicy; every other call reaches the database once.
 * The constructor also registers a BSON class map for DlpInfoHit unless one is already registered.
 */
using MongoDB.Driver;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer;

public sealed class FileProvider : IFileProvider
{
    private readonly IDatabase _database;
    /// <summary>
    /// Hands out a new retry policy on each call to CreateRetryPolicy; AddFile is its only user.
    /// </summary>
    private readonly IGenericProviderRetryPolicy _policy;

    public FileProvider(IDatabase database, IGenericProviderRetryPolicy policy)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
        _policy = policy ?? throw new ArgumentNullException(nameof(policy));

        // registers class map for deserialization if not exists
        if (!MongoDB.Bson.Serialization.BsonClassMap.IsClassMapRegistered(typeof(DlpInfoHit)))
        {
            // RegisterClassMap throws if the type is already mapped, so the check above is what
            // lets more than one FileProvider be constructed in the same process.
            MongoDB.Bson.Serialization.BsonClassMap.RegisterClassMap<DlpInfoHit>();
        }
    }

    /// <summary>
    /// StartIndex and Count are passed on together with an Id sort in the requested direction. A
    /// null CustomFileFilter leaves only the scan id condition, so every file of the scan is
    /// eligible for the page.
    /// </summary>
    public Task<IEnumerable<File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter, CancellationToken cancellationToken = default)
    {
        return _database.GetAllPagedByFilterAndSort(
            FilterByScanIdAndFilesScanFilter(fileEnumerationFilter.ScanId, fileEnumerationFilter.CustomFileFilter),
            GetSortingOrderById(fileEnumerationFilter.SortingOrder),
            fileEnumerationFilter.StartIndex,
            fileEnumerationFilter.Count,
            "files",
            cancellationToken
        );
    }

    public Task<File> GetById(string id, CancellationToken cancellationToken = default)
    {
        return _database.GetOneByFilter(
            GetFileByIdFilter(id),
            "files",
            null,
            cancellationToken
        );
    }

    /// <summary>
    /// Asks for at most one InProgress file of the scan (start 0, count 1) in ascending Id order.
    /// Size only orders files that share an Id. FirstOrDefault yields null when the scan has no
    /// file in progress.
    /// </summary>
    public async Task<File> GetTheSmallestFileInProgressByDiscoveryOrder(string scanId, CancellationToken cancellationToken = default)
    {
        var foundFiles = await _database.GetAllPagedByFilterAndSort(
            FilterScanProcessingStateByValue(scanId, ProcessingState.InProgress),
            SortByOldestFileAndBySmallestOne(),
            0,
            1,
            "files",
            cancellationToken
        ).ConfigureAwait(false);

        return foundFiles.FirstOrDefault();
    }

    public Task AddFile(File file, CancellationToken cancellationToken = default)
    {
        // The insert lambda runs again on each attempt the policy allows. This method returns a
        // plain Task, so callers see completion or the final exception but not InsertOne's result.
        return _policy.CreateRetryPolicy().ExecuteAsync(
            () => _database.InsertOne(file, "files", cancellationToken));
    }

    public Task<DbDeleteResult> DeleteByScanId(string scanId, CancellationToken cancellationToken = default)
    {
        return _database.DeleteAll<File>(
            FilterByScanId(scanId),
            "files",
            cancellationToken
        );
    }

    /// <summary>
    /// Uses an $in match on ScanId, so one call clears the files of every listed scan; an empty
    /// list matches no documents.
    /// </summary>
    public Task<DbDeleteResult> DeleteAllFromMultipleScans(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        return _database.DeleteAll<File>(
            Builders<File>.Filter.In(e => e.ScanId, scanIds),
            "files",
            cancellationToken
        );
    }

    /// <summary>
    /// A file counts only if its path and hash both match and it is in the Available state; any
    /// found document gives true, and null gives false.
    /// </summary>
    public async Task<bool> AnyFilesByHashAndPath(string filePath, string hash, CancellationToken cancellationToken = default)
    {
        return await _database.GetOneByFilter(
            FilterProcessedFilesByPathAndHash(filePath, hash),
            "files",
            null,
            cancellationToken
        ).ConfigureAwait(false) != null;
    }

    /// <summary>
    /// Applies the caller's update definition to the file with this id; fields the definition does
    /// not name stay as stored.
    /// </summary>
    public Task<bool> Update(string fileId, UpdateDefinition<File> updateDefinition, CancellationToken cancellationToken = default)
    {
        return _database.UpdateOne(
            fileId,
            updateDefinition,
            "files",
            cancellationToken
        );
    }

    /// <summary>
    /// Uses the same InProgress filter as GetTheSmallestFileInProgressByDiscoveryOrder, so a count
    /// of zero means that method returns null for this scan.
    /// </summary>
    public Task<long> GetPendingFilesCount(string scanId, CancellationToken cancellationToken = default)
    {
        return _database.CountByFilter(
            FilterScanProcessingStateByValue(scanId, ProcessingState.InProgress),
            "files",
            cancellationToken
        );
    }

    public Task<long> GetTotalFilesCount(string scanId, CustomFileFilter customFileFilter = null, CancellationToken cancellationToken = default)
    {
        return _database.CountByFilter(
            FilterByScanIdAndFilesScanFilter(scanId, customFileFilter),
            "files",
            cancellationToken
        );
    }

    /// <summary>
    /// Swaps the whole stored document for replacement, whereas Update changes only the fields its
    /// definition names.
    /// </summary>
    public Task<bool> Replace(string fileId, File replacement, CancellationToken cancellationToken = default)
    {
        return _database.ReplaceOne(
            fileId,
            replacement,
            "files",
            cancellationToken
        );
    }

    /// <summary>
    /// Streams pages of up to pageSize files (1000 by default) that are still eligible for another
    /// attempt under the cap in ComposeFilterForRetry.
    /// </summary>
    public IAsyncEnumerable<IEnumerable<File>> GetAllPaginatedForRetry(string scanId, ProcessingState processingState, int pageSize = 1000, CancellationToken cancellationToken = default)
    {
        return _database.GetAllByFilterPaginated(
            ComposeFilterForRetry(scanId, processingState),
            "files",
            pageSize,
            cancellationToken
        );
    }

    private static SortDefinition<File> GetSortingOrderById(SortingOrder sortingOrder)
    {
        // Any SortingOrder value other than the two named ones throws ArgumentOutOfRangeException
        // instead of falling back to a default order.
        return sortingOrder switch
        {
            SortingOrder.Ascending => Builders<File>.Sort.Ascending(file => file.Id),
            SortingOrder.Descending => Builders<File>.Sort.Descending(file => file.Id),
            _ => throw new ArgumentOutOfRangeException(nameof(sortingOrder), sortingOrder, null)
        };
    }

    private static SortDefinition<File> GetAscendingBySize()
    {
        return Builders<File>.Sort.Ascending(file => file.Size);
    }

    private static SortDefinition<File> SortByOldestFileAndBySmallestOne()
    {
        // Id is the primary sort key; Size decides only between files with equal Id.
        return Builders<File>.Sort.Combine(
            GetSortingOrderById(SortingOrder.Ascending),
            GetAscendingBySize());
    }

    private static FilterDefinition<File> GetFileByIdFilter(string fileId)
    {
        return Builders<File>.Filter.Eq(file => file.Id, fileId);
    }

    private static FilterDefinition<File> FilterProcessedFilesByPathAndHash(string filePath, string hash)
    {
        return Builders<File>.Filter.And(
            Builders<File>.Filter.Eq(file => file.Path, filePath),
            Builders<File>.Filter.Eq(file => file.Hash, hash),
            FilesWithProcessingState(ProcessingState.Available));
    }

    private static FilterDefinition<File> FilterFilesCustomFilter(CustomFileFilter customFileFilter)
    {
        // Filter.Empty matches every document, so inside the And built by the callers a null
        // filter reduces the query to the scan id alone.
        return customFileFilter != null ? customFileFilter.GetFilterDefinition() : Builders<File>.Filter.Empty;
    }

    private static FilterDefinition<File> FilterScanProcessingStateByValue(string scanId, ProcessingState value)
    {
        return Builders<File>.Filter.And(
            FilterByScanId(scanId),
            FilesWithProcessingState(value));
    }

    private static FilterDefinition<File> FilterByScanIdAndFilesScanFilter(string scanId, CustomFileFilter customFileFilter)
    {
        return Builders<File>.Filter.And(
            FilterByScanId(scanId),
            FilterFilesCustomFilter(customFileFilter));
    }

    private static FilterDefinition<File> FilterByScanId(string scanId)
    {
        return Builders<File>.Filter.Eq(file => file.ScanId, scanId);
    }

    private static FilterDefinition<File> FilesWithProcessingState(ProcessingState processingState)
    {
        return Builders<File>.Filter.Eq(file => file.ProcessingState, processingState);
    }

    private static FilterDefinition<File> ComposeFilterForRetry(string scanId, ProcessingState processingState)
    {
        // The retry count must be below 3. Files with counts 0, 1 or 2 are returned; a file with
        // count 3 is left out for good.
        return Builders<File>.Filter
            .And(
                FilterByScanId(scanId),
                FilesWithProcessingState(processingState),
                Builders<File>.Filter.Lt(e => e.FileProcessingDetails.ProcessingRetryCount, 3));
    }
}
