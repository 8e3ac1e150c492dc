/*
 * Finds one blob by exact name by listing with that name as the prefix. The blob is returned only
 * when it passes IsFiltered and is not an ignored empty object.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.discovery.azureblob.service;

internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    public async Task<BlobItem?> GetSingleObject(BlobContainerClient blobContainerClient, AzureBlobStorageMessage storageMessage, string objectPath,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Listing by the exact name as prefix returns the blob with the same properties a regular listing gives.
        await foreach (var blobItem in blobContainerClient.GetBlobsAsync(prefix: objectPath, cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            // A prefix listing also returns longer names such as "a.txt.bak" for "a.txt", so only
            // an exact name match counts.
            if (blobItem.Name == objectPath)
            {
                // The first exact match decides the result. A missing ContentLength counts as 0,
                // and a rejected blob yields null, just as a missing one does.
                return blobItem.IsFiltered() && !DiscoveredObjectHelper.ShouldIgnoreEmptyObject(blobItem.Properties?.ContentLength ?? 0) ? blobItem : null;
            }
        }

        // Null when no listed blob has exactly this name.
        return null;
    }
}
