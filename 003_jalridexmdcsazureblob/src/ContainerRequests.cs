/*
 * Lists the containers of a storage account and the blobs of one container through paged Azure SDK
 * queries, gathering every page into a list. A RequestFailedException from either listing is
 * logged as critical and rethrown. Blob listings pass through a filter that keeps block blobs
 * unconditionally, and keeps append and page blobs only when their last modification is more than
 * 60 seconds old; any other blob type is dropped. A monitoring counter is bumped once per page of
 * blobs read.
 */
using Azure;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using BlobType = Azure.Storage.Blobs.Models.BlobType;

namespace jalridex.mdcs.azureblob;

internal sealed class ContainerRequests : IContainerRequests
{
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;

    public ContainerRequests(IAzureBlobClientFactory azureBlobClientFactory)
    {
        _azureBlobClientFactory = azureBlobClientFactory ??
                                  throw new ArgumentNullException(nameof(azureBlobClientFactory));
    }

    public async Task<IEnumerable<BlobContainerItem>> ListContainers(AzureBlobCredentials azureBlobCredentials,
        string? prefix = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var containerItems = new List<BlobContainerItem>();

        try
        {
            // Every page is consumed before returning, so the result holds all matching containers
            // rather than the first page.
            await foreach (var listBlobsFlatSegment in _azureBlobClientFactory
                               .GetBlobServiceClient(azureBlobCredentials)
                               .GetBlobContainersAsync(cancellationToken: cancellationToken, prefix: prefix)
                               .AsPages(pageSizeHint: AzureBlobSettings.ListResponsePageSize)
                               .ConfigureAwait(false)
                               .WithCancellation(cancellationToken))
            {
                containerItems.AddRange(listBlobsFlatSegment.Values);
            }

            return containerItems;
        }
        catch (RequestFailedException rfe)
        {
            ServiceLogger.LogException(LoggerName.CloudStorageService,
                $"Error at getting containers for Storage Account {azureBlobCredentials.StorageAccount}",
                rfe, LogLevel.Critical);
            throw;
        }
    }

    public async Task<IEnumerable<BlobItem>> ListBlobsInContainer(AzureBlobCredentials azureBlobCredentials,
        string containerName, string? prefix = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // Building the paged query issues no request yet; the requests happen while
            // FilterBlobItems enumerates it, inside this try block.
            var containerResultSegment = _azureBlobClientFactory
                .GetBlobContainerClient(azureBlobCredentials, containerName).GetBlobsAsync(
                    prefix: prefix,
                    cancellationToken: cancellationToken).AsPages(pageSizeHint: AzureBlobSettings.ListResponsePageSize);
            return await FilterBlobItems(containerResultSegment, cancellationToken).ConfigureAwait(false);
        }
        catch (RequestFailedException rfe)
        {
            ServiceLogger.LogException(LoggerName.CloudStorageService,
                $"Error at getting blobs for container {containerName}", rfe, LogLevel.Critical);
            throw;
        }
    }

    private static async Task<IEnumerable<BlobItem>> FilterBlobItems(
        IAsyncEnumerable<Page<BlobItem>> blobResultSegment, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var blobItems = new List<BlobItem>();
        await foreach (var blobItem in blobResultSegment.WithCancellation(cancellationToken))
        {
            // Counts pages, not individual blobs.
            AzureBlobMonitoring.CountListBlobsFromContainer();
            foreach (var item in blobItem.Values)
            {
                // Block blobs are kept without the age check.
                if (item.Properties.BlobType == BlobType.Block)
                {
                    blobItems.Add(item);
                    continue;
                }

                // Append and page blobs may still be receiving writes, so one modified within the
                // last minute is skipped; one changed 30 seconds ago is left out, one changed 90
                // seconds ago is kept.
                var filterByBlobItem = IsBlobCompletedUploaded(item) &&
                                       (item.Properties.BlobType == BlobType.Append ||
                                        item.Properties.BlobType == BlobType.Page);
                if (filterByBlobItem) blobItems.Add(item);
            }
        }

        return blobItems;
    }

    private static bool IsBlobCompletedUploaded(BlobItem item)
    {
        // Uses the current UTC time, so the same blob can be excluded on one call and included on
        // a later one.
        return DateTimeOffset.UtcNow - item.Properties.LastModified > TimeSpan.FromSeconds(60);
    }
}
