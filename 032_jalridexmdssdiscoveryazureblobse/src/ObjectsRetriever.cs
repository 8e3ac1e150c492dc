/*
 * Lists one level of a container under a discovery's prefix, page by page, and splits each page
 * into blobs to report and subfolder prefixes to descend into later. Nothing here recurses; each
 * yielded pair lets the caller handle a page's objects and queue its subfolders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class ObjectsRetriever : IObjectsRetriever
    {
        public async IAsyncEnumerable<(IEnumerable<BlobItem>, IEnumerable<string>)> GetObjectsRecursive(
            BlobContainerClient blobContainerClient, DiscoveryInformation discoveryInformation,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The "/" delimiter makes the service return virtual folders as prefix entries instead
            // of every nested blob; the page size is only a hint to the service.
            await foreach (var blobItemsPage in blobContainerClient
                               .GetBlobsByHierarchyAsync(delimiter: "/", prefix: discoveryInformation.GetPrefix(),
                                   cancellationToken: cancellationToken)
                               .AsPages(pageSizeHint: AzureBlobSettings.ListResponsePageSize)
                               .WithCancellation(cancellationToken))
            {
                var blobItems = blobItemsPage.Values.Where(o => !o.IsPrefix).Select(o => o.Blob);
                var subFolders = blobItemsPage.Values.Where(o => o.IsPrefix).Select(o => o.Prefix).ToList();
                // Filtering is materialized before yielding, so each page is filtered even if the
                // consumer never enumerates its blobs.
                yield return (FilterBlobItems(blobItems, cancellationToken), subFolders);
            }
        }

        private static IEnumerable<BlobItem> FilterBlobItems(IEnumerable<BlobItem> blobItems,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Counted once per page, not once per blob.
            AzureBlobMonitoring.CountListBlobsFromContainer();
            // A missing ContentLength counts as zero, so a blob with no reported length goes
            // through the empty-object check like an empty one.
            return blobItems.Where(blobItem => blobItem.IsFiltered() && !DiscoveredObjectHelper.ShouldIgnoreEmptyObject(blobItem.Properties?.ContentLength ?? 0)).ToList();
        }
    }
}
