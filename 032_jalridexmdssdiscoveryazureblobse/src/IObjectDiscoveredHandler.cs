/*
 * Contract for reporting how discovery of one Azure blob ended, either with the listed blob item
 * and its storage and scan, or with failure details, a failure type and a reason.
 */
using Azure.Storage.Blobs.Models;

namespace jalridex.mdss.discovery.azureblob.service;

internal interface IObjectDiscoveredHandler
{
    Task HandleObjectDiscoveryFinished(BlobItem blobItem, AzureBlobStorageMessage storageMessage, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, string? objectId = null, CancellationToken cancellationToken = default);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}
