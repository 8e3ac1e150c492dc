using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace jalridex.mdss.discovery.azureblob.service;

internal interface IObjectsRetriever
{
    /// <summary>
    /// One tuple per listing page: the blobs kept by the filters and the subfolder prefixes.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<BlobItem>, IEnumerable<string>)> GetObjectsRecursive(BlobContainerClient blobContainerClient,
        DiscoveryInformation discoveryInformation, CancellationToken cancellationToken);
}
