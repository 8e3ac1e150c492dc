/*
 * Fetches the extracted-file list of a scanned archive from the engine and stores it in batches,
 * one pass per handled notification. Each pass counts the rows already stored for the scan result
 * and skips that many listed files. It stores the next batch, then either publishes an event that
 * triggers the next pass or marks extraction finished. Passes of one archive must not overlap,
 * because the skip count is read before the new rows are written. Example with a limit of 100 and
 * 250 files: the first pass stores 0 to 99, the second 100 to 199. The third stores 200 to 249,
 * and since 250 is not below 250 it logs and completes.
 */
using Newtonsoft.Json;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using ArchiveFiles = jalridex.mdcs.scanning.ExtractedFiles;
using ArchiveFile = jalridex.mdcs.scanning.FilesInArchive;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Stores the engine's results of the files extracted from an archive (STORE_ARCHIVE_SCAN_RESULTS) as
/// ArchiveScanResult rows under the archive's scan result. A pass stores at most ARCHIVE_HANDOFF_MAX_NODES files and
/// hands the rest on as a ProcessRemainingArchiveFilesEvent; once every file is stored, or when the engine gives no
/// list, the file's archive extraction is complete and its ArchivePending entry is removed.
/// </summary>
internal sealed class ArchiveResultsHandler(IHttpClientFactory httpClientFactory,
    IArchiveCoreScanResultRepository archiveCoreScanResultRepository,
    IWriteThroughCachedProvider<FileDto> fileCachedProvider, ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    : INotificationHandler<RetrieveArchiveResultsRequest>, INotificationHandler<ProcessRemainingArchiveFilesRequest>
{
    /// <summary>
    /// Starts the first pass when the engine's results are first retrieved.
    /// </summary>
    public Task Handle(RetrieveArchiveResultsRequest request, CancellationToken cancellationToken) =>
        StoreArchiveFileResults(request.DataId, request.ScanResultId, request.Url, request.ApiKey, request.SessionCookie,
            request.FileId, request.ScanId, cancellationToken);

    /// <summary>
    /// Runs each follow-up pass; its request carries the same fields as the first one, so both
    /// passes share one routine.
    /// </summary>
    public Task Handle(ProcessRemainingArchiveFilesRequest request, CancellationToken cancellationToken) =>
        StoreArchiveFileResults(request.DataId, request.ScanResultId, request.Url, request.ApiKey, request.SessionCookie,
            request.FileId, request.ScanId, cancellationToken);

    private async Task StoreArchiveFileResults(string dataId, string scanResultId, string url, string apiKey,
        string? sessionCookie, string fileId, string scanId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var archiveFiles = await GetArchiveFiles(url, dataId, apiKey, sessionCookie, cancellationToken);
        if (archiveFiles is not null)
        {
            // A missing list is treated as empty. The batch is then empty and 0 is not below 0, so
            // the file goes straight to completion.
            var files = archiveFiles.FilesInArchive ?? [];
            // The engine lists the files in the same order each time, so the rows an earlier pass stored are skipped.
            var stored = (await archiveCoreScanResultRepository.GetByScanResultIdAndParentId(scanResultId, null!, 0,
                int.MaxValue, cancellationToken)).Count();
            var batch = files.Skip(stored).Take(EnvironmentVariable.ArchiveHandoffMaxNodes).ToList();
            if (batch.Count > 0)
            {
                // The rows belong to the tenant of the file, as its scan result does.
                var tenantId = (await fileCachedProvider.GetById(fileId, cancellationToken))?.TenantId ?? string.Empty;
                await archiveCoreScanResultRepository.AddRange(batch.Select(f => ToArchiveScanResult(f, scanResultId, tenantId)).ToList(),
                    cancellationToken);
            }

            // More files remain beyond this batch, so another pass is queued and this pass returns
            // before completion is marked.
            if (stored + batch.Count < files.Count)
            {
                // The session cookie is sent as an empty string when absent. The event is stamped
                // with the tenant of the current event bus context.
                await eventBusService.PublishProcessRemainingArchiveFilesEvent(new ProcessRemainingArchiveFilesEvent
                {
                    DataId = dataId,
                    ScanResultId = scanResultId,
                    Url = url,
                    ApiKey = apiKey,
                    SessionCookie = sessionCookie ?? string.Empty,
                    TenantId = eventBusTenantProvider.TenantId,
                    FileId = fileId,
                    ScanId = scanId
                }, cancellationToken);
                return;
            }

            Log.Information("Stored the scan results of {Count} archive files of file {FileId}", files.Count, fileId);
        }

        // Completion runs both after the last batch and when no list could be fetched. Progress is
        // written to the cache and flushed first, then the file is removed from the scan's
        // pending-archive hash.
        await fileCachedProvider.WriteToCacheAndFlushAsync(fileId,
            file => file.Progress.ArchiveExtraction = ProgressConstants.MaxPercentage, cancellationToken);
        await cacheServiceFactory.CreateHashService().RemoveHashCacheItem(CacheKeys.ArchivePendingPrefix + scanId, fileId,
            cancellationToken);
    }

    /// <summary>
    /// The archive's extracted files with their results, from "&lt;engine url&gt;/file/&lt;data id&gt;/extracted_files";
    /// null when the engine can't be reached or refuses.
    /// </summary>
    private async Task<ArchiveFiles?> GetArchiveFiles(string url, string dataId, string apiKey, string? sessionCookie,
        CancellationToken cancellationToken)
    {
        // The engine URL and data id become path segments, so
        // "<url>/file/<dataId>/extracted_files" is requested.
        var extractedFilesUrl = Flurl.Url.Combine(url, "file", dataId, "extracted_files");
        using var restRequest = new RestRequest(HttpMethod.Get, new Uri(extractedFilesUrl));
        // The API key and cookie headers are each added only when a value is present.
        if (!string.IsNullOrEmpty(apiKey)) restRequest.AddHeader("apikey", apiKey);
        if (!string.IsNullOrWhiteSpace(sessionCookie)) restRequest.AddHeader("Cookie", sessionCookie);

        try
        {
            using var response = await httpClientFactory.CreateClient(HttpClientName.BasicClient).SendAsync(restRequest, cancellationToken);
            // The body is read before the status check so a failing response can be logged with
            // its text.
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                Log.Error("Getting the extracted files of {DataId} from {Url} failed: {StatusCode} {Body}", dataId,
                    extractedFilesUrl, response.StatusCode, body);
                return null;
            }

            // Any success status is parsed as the extracted-file list.
            return JsonConvert.DeserializeObject<ArchiveFiles>(body);
        }
        catch (HttpRequestException ex)
        {
            Log.Error(ex, "Getting the extracted files of {DataId} from {Url} failed", dataId, extractedFilesUrl);
            return null;
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            Log.Error(ex, "Getting the extracted files of {DataId} from {Url} failed", dataId, extractedFilesUrl);
            return null;
        }
    }

    /// <summary>
    /// Builds one row per extracted file, keeping the engine's full JSON for that file in
    /// CoreScanResult.
    /// </summary>
    private static ArchiveScanResult ToArchiveScanResult(ArchiveFile file, string scanResultId, string tenantId)
    {
        // One timestamp serves both CreatedAt and LastUpdated, so new rows show no update yet.
        var now = DateTime.UtcNow;
        return new ArchiveScanResult
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanResultId = scanResultId,
            CoreScanResult = JsonConvert.SerializeObject(file),
            ResultI = Enum.TryParse<ResultI>(file.ProcessInfo?.Result, true, out var resultI) ? resultI : ResultI.Processing,
            ScanAllResultI = (short)(file.ScanAllResultI ?? file.ScanResultI ?? 0),
            TotalDetections = (short?)file.DetectedBy,
            CreatedAt = now,
            LastUpdated = now,
            TenantId = tenantId
        };
    }
}
