/*
 * Tracks folder discovery progress for a scan in cache hashes keyed by the scan's discovery
 * pattern. When a discovery request finishes, Failed and Aborted states are stored under a status
 * key. Otherwise each reported subfolder gets an in-progress counter set to 0, and the finished
 * folder's counter is decremented. Once that counter is zero or below, the folder's key is removed
 * with retries. If the workflow's enabled empty-folder remediation applies, the folder is pushed
 * to a per-scan sorted set scored by depth. The second RemoveFolderDiscoveryInProgress overload
 * builds its scan pattern from the event's scan and execution ids instead of a ScanDto, and it
 * never touches the sorted set.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal sealed class StorageDiscoveryAlgorithm : IStorageDiscoveryAlgorithm
{
    private readonly caching.ICacheHashService _cacheHashService;
    private readonly caching.ICacheListService _listService;
    /// <summary>
    /// Together with the interval below, this allows up to 300 waits of 500 ms, about 150 seconds
    /// in all, before key removal gives up.
    /// </summary>
    private const int PollyNumberOfRetries = 300;
    private const int PollyTimeIntervalInMilliSecondsBetweenRetries = 500;

    public StorageDiscoveryAlgorithm(caching.ICacheServiceFactory cacheServiceFactory)
    {
        _cacheHashService = cacheServiceFactory.CreateHashService();
        _listService = cacheServiceFactory.CreateListService();
    }

    public async Task ProcessDiscoveryRequestFinishedInformation(DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, ScanDto scan, WorkflowDto workflow, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A Running state changes nothing in the cache; only terminal states go on to the steps
        // below.
        if (discoveryRequestFinishedInformation.DiscoveryRequestFinishedState == DiscoveryRequestFinishedState.Running)
        {
            return;
        }

        if (discoveryRequestFinishedInformation.DiscoveryRequestFinishedState is DiscoveryRequestFinishedState.Failed or DiscoveryRequestFinishedState.Aborted)
        {
            // Stores the failure state itself under the status key and skips the subfolder and
            // counter steps. A false result from the cache is only logged.
            if (!await _cacheHashService.HashSet(scan.GetDiscoveryScanPattern(), GetStorageDiscoveryStatusKey(scan), discoveryRequestFinishedInformation.DiscoveryRequestFinishedState, GetCacheOptions(), cancellationToken))
            {
                Log.Error("Cannot set key for failed status");
            }
            return;
        }

        foreach (var subfolderDetails in discoveryRequestFinishedInformation.SubFolders)
        {
            var discoveryKey = GetDiscoveryKey("MDSS-Cache-Discovery-InProgress", scan, subfolderDetails);
            // Seeding each subfolder's counter at 0 means that subfolder's own finish later
            // decrements it to -1, which is at or below zero and triggers removal. The Information
            // log below runs even when this set failed.
            if (!await _cacheHashService.HashSet(scan.GetDiscoveryScanPattern(), discoveryKey, 0, GetCacheOptions(), cancellationToken))
            {
                Log.Error("Cannot set key {DiscoveryKey} for subfolder {SubfolderDetails}", discoveryKey, subfolderDetails);
            }
            Log.Information("Key {DiscoveryKey} was set in cache", discoveryKey);
        }

        // Removal happens only when the decrement brings the counter to zero or below; while
        // batches are still outstanding the key stays.
        if (await UpdateNumberOfBatchesInCache(scan, discoveryRequestFinishedInformation, cancellationToken))
        {
            await RemoveFolderDiscoveryInProgress(scan, discoveryRequestFinishedInformation, workflow, cancellationToken);
        }
    }

    private async Task<bool> UpdateNumberOfBatchesInCache(ScanDto scan, DiscoveryRequestFinishedInformation request, CancellationToken cancellationToken)
    {
        var scanPattern = scan.GetDiscoveryScanPattern();
        // The root folder, meaning blank CurrentFolderDetails, uses a fixed key. Any other folder
        // uses the hashed folder key, so the same folder string always maps to the same key.
        var key = string.IsNullOrWhiteSpace(request.CurrentFolderDetails) ? $"{scanPattern}-RootFolder-MDSS-Cache-Discovery-InProgress" : GetDiscoveryKey("MDSS-Cache-Discovery-InProgress", scan, request.CurrentFolderDetails);
        var nrOfBatches = await _cacheHashService.HashDecrement(scanPattern, key, 1, new caching.CacheOptions { ExpirationType = caching.ExpirationType.Absolute }, cancellationToken);

        // For example, a counter at 2 becomes 1 and returns false, while a counter at 1 becomes 0
        // and returns true. A null result from the cache also returns false, so the key is left
        // alone.
        return nrOfBatches is not null and <= 0;
    }

    public async Task RemoveFolderDiscoveryInProgress(ScanDto scan, DiscoveryRequestFinishedInformation request, WorkflowDto workflow, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await RemoveDiscoveryInProgressKey(scan.GetDiscoveryScanPattern(), request, cancellationToken);

        if (ShouldFolderBeRemoved(workflow, request))
        {
            // The set is scored by request.Depth, so entries in EmptyFolders-Scan-{id} are ordered
            // by folder depth.
            await _listService.PushSortedSet($"EmptyFolders-Scan-{scan.Id}", request.CurrentFolderDetails, request.Depth, new caching.CacheOptions(), cancellationToken);
        }
    }

    public async Task RemoveFolderDiscoveryInProgress(DiscoveryRequestFinishedEvent discoveryRequestFinishedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This pattern must match the one GetDiscoveryScanPattern produces for the same scan, or
        // the key removed will not be the key that was set.
        var scanPattern = $"Scan-{discoveryRequestFinishedEvent.ScanId}-ExecutionId-{discoveryRequestFinishedEvent.ScanExecutionId}";
        await RemoveDiscoveryInProgressKey(scanPattern, discoveryRequestFinishedEvent.DiscoveryRequestFinishedInformation, cancellationToken);
    }

    private async Task RemoveDiscoveryInProgressKey(string scanPattern, DiscoveryRequestFinishedInformation request, CancellationToken cancellationToken)
    {
        var key = string.IsNullOrWhiteSpace(request.CurrentFolderDetails) ? $"{scanPattern}-RootFolder-MDSS-Cache-Discovery-InProgress" : GetDiscoveryKey("MDSS-Cache-Discovery-InProgress", scanPattern, request.CurrentFolderDetails);
        var retries = 0;

        // Only a false result is retried. Exceptions from the cache are not handled by this policy
        // and propagate to the caller.
        var policy = Policy.HandleResult<bool>(o => o == false)
            .WaitAndRetryAsync(
                sleepDurations: SleepDurations,
                onRetry: (_, _, retryAttempt, _) =>
                {
                    // This closure keeps the last retry number for the success log; it stays 0
                    // when the first attempt succeeds.
                    retries = retryAttempt;
                    // Logs only on every 100th retry, at attempts 100, 200 and 300, to limit log
                    // volume during long waits.
                    if (retryAttempt % 100 == 0)
                    {
                        Log.Warning("Unable to remove key from cache. Key: {Key}. RetryAttempt: {Attempt}. Wait time: {Time} ms", key, retryAttempt, PollyTimeIntervalInMilliSecondsBetweenRetries);
                    }
                });

        Log.Debug("Clearing discovery folder hash key {Key} from cache. CurrentFolder: {CurrentFolder}. IsEmptyFolderOrRoot: {IsEmptyFolderOrRoot}", key, request.CurrentFolderDetails, request.EmptyFolderOrRoot);

        if (!await policy.ExecuteAsync(async token => await _cacheHashService.RemoveHashCacheItem(scanPattern, key, token), cancellationToken))
        {
            // After all retries fail, this also checks whether the key still exists, so the log
            // shows whether it was already gone.
            Log.Error("Cannot remove key for currentFolder {CurrentFolder}. Key: {Key}. Is in cache: {IsInCache}. Number of retries: {NumberOfRetries}. ", request.CurrentFolderDetails, key, await _cacheHashService.HashCacheItemKeyExists(scanPattern, key, cancellationToken), PollyNumberOfRetries);
        }
        else
        {
            Log.Information("Key {DiscoveryKey} was removed from cache after {Retries} retries", key, retries);
        }
    }

    private static bool ShouldFolderBeRemoved(WorkflowDto workflow, DiscoveryRequestFinishedInformation request)
    {
        // Only the first DeleteEmptyFolder remediation is considered; any later ones of that type
        // are ignored.
        var remediation = workflow.Remediations.FirstOrDefault(r => r.Type == RemediationType.DeleteEmptyFolder);
        var deleteEmptyFolderConfig = JsonParser<DeleteEmptyFoldersConfigDto>.Deserialize(remediation?.Configuration ?? string.Empty);
        // With no remediation, the enabled check is false, so the method returns false whatever
        // the parser yields for the empty string. The root folder and folders flagged
        // EmptyFolderOrRoot are never queued.
        if (deleteEmptyFolderConfig != null && remediation?.IsEnabled == true && !request.EmptyFolderOrRoot)
        {
            // Only folders deeper than the configured depth are queued: with a configured depth of
            // 2, depth 3 returns true and depth 2 returns false.
            return request.Depth > deleteEmptyFolderConfig.Depth;
        }

        return false;
    }

    /// <summary>
    /// Yields 300 identical 500 ms delays, one before each retry.
    /// </summary>
    private static IEnumerable<TimeSpan> SleepDurations => Backoff.ConstantBackoff(TimeSpan.FromMilliseconds(PollyTimeIntervalInMilliSecondsBetweenRetries), PollyNumberOfRetries);

    private static string GetStorageDiscoveryStatusKey(ScanDto scan) => $"{scan.GetDiscoveryScanPattern()}-MDSS-Cache-Discovery-Status";

    private static string GetDiscoveryKey(string suffix, ScanDto scan, string folderDetails) => GetDiscoveryKey(suffix, scan.GetDiscoveryScanPattern(), folderDetails);

    /// <summary>
    /// Builds keys of the form {scanPattern}-HashFolder-{hash of folder details}-{suffix}. Because
    /// the folder text is hashed, paths of any length give keys of a bounded form.
    /// </summary>
    private static string GetDiscoveryKey(string suffix, string scanPattern, string folderDetails) => $"{scanPattern}-HashFolder-{HashingHelper.CreateHash(folderDetails)}-{suffix}";

    /// <summary>
    /// Returns a new options object with absolute expiration on each call, so callers never share
    /// one instance.
    /// </summary>
    public caching.CacheOptions GetCacheOptions() => new() { ExpirationType = caching.ExpirationType.Absolute };
}
