/*
 * Lets a real-time poll reuse RegularDiscovery unchanged. StartRealTimeDiscovery puts a
 * RecentFilesOnly decorator over the injected retriever and hands it to a fresh RegularDiscovery,
 * which then sees only the files this filter lets through. Folders always pass untouched, so the
 * walk still reaches every sub-folder.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Microsoft.Graph.Models;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Real-time polling of one folder: like a regular folder discovery, but only files changed since the real-time
/// scan started (and left alone for the cooldown) are published; older ones are logged once.
/// </summary>
internal sealed class PollingRtpDiscovery(IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
    ICommonLogAggregator commonLogAggregator, IObjectOwnerHelper objectOwnerHelper, IObjectEntryHandler objectEntryHandler) : IRtpDiscovery
{
    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        // RealTimeScanConfig is dereferenced with !, so the scan message must carry a real-time
        // config.
        var startDate = scanMessage.ScanConfig.RealTimeScanConfig!.StartDate;
        var recent = new RecentFilesOnly(objectsRetriever, startDate, commonLogAggregator, scanMessage.Id);
        return await new RegularDiscovery(recent, objectDiscoveredHandler, objectOwnerHelper, objectEntryHandler)
            .StartDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
    }

    private sealed class RecentFilesOnly(IObjectsRetriever inner, DateTime startDate, ICommonLogAggregator commonLogAggregator, string scanId) : IObjectsRetriever
    {
        public async IAsyncEnumerable<(IEnumerable<DriveItem> Files, IEnumerable<DriveItem> Folders)> GetFolderItems(OneDriveStorageMessage storageMessage,
            OneDriveDirectoryDetails directoryDetails, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var (files, folders) in inner.GetFolderItems(storageMessage, directoryDetails, cancellationToken).ConfigureAwait(false))
            {
                var recent = new List<DriveItem>();
                foreach (var file in files)
                {
                    // A missing modification time falls back to DateTimeHelper.MinValueUtc before
                    // it is compared with the start date.
                    var modified = file.LastModifiedDateTime.GetValueOrDefault(DateTimeHelper.MinValueUtc).UtcDateTime;
                    if (modified >= startDate)
                    {
                        // A recent file still inside the cooldown is neither yielded nor logged on
                        // this pass.
                        if (DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, modified)) recent.Add(file);
                        continue;
                    }

                    var message = $"Object ({file.Name}, {file.Size}) was added before Real Time Processing started on {startDate}";
                    // The key is the scan id joined with the item id, so the aggregator decides
                    // per file and per scan.
                    if (await commonLogAggregator.ShouldLog(scanId + file.Id, nameof(GetFolderItems), message, cancellationToken).ConfigureAwait(false))
                    {
                        Log.Information(message);
                    }
                }

                // A page is yielded even when no file survives, so the folders found on it still
                // reach RegularDiscovery.
                yield return (recent, folders);
            }
        }
    }
}
