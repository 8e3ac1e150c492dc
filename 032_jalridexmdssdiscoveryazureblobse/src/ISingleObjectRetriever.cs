using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace jalridex.mdss.discovery.azureblob.service;

internal interface ISingleObjectRetriever
{
    /// <summary>
    /// The blob at the path, or null when it is absent, a folder marker or empty.
    /// </summary>
    Task<BlobItem?> GetSingleObject(BlobContainerClient blobContainerClient, AzureBlobStorageMessage storageMessage, string objectPath,
        CancellationToken cancellationToken = default);
}
