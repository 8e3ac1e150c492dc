/*
 * Contracts for Azure Files discovery: reporting an object's outcome, building object information,
 * listing a share folder by folder, and fetching one object by path.
 */
using Azure.Storage.Files.Shares;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal interface IObjectDiscoveredHandler
    {
        /// <summary>
        /// Unlike the other storage handlers, cancellationToken comes before the optional objectId
        /// here, so named arguments avoid mixing them up.
        /// </summary>
        Task HandleObjectDiscoveryFinished(AzureFilesObject azureFilesObject, AzureFilesStorageMessage storageMessage, ScanMessage scanMessage,
            ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null);

        Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
            ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
    }

    internal interface IObjectEntryHandler
    {
        ObjectInformation CreateObjectInformation(AzureFilesObject azureFilesObject, string scanId, string? objectId = null);
    }

    internal interface IObjectsRetriever
    {
        /// <summary>
        /// Yields the objects of each listed page together with the prefixes of its subfolders,
        /// working through a ShareClient.
        /// </summary>
        IAsyncEnumerable<(IEnumerable<AzureFilesObject> discoveredObjects, IEnumerable<string> prefixes)> GetObjectsRecursive(ShareClient shareClient,
            AzureFilesStorageMessage storageMessage, DiscoveryInformation discoveryInformation, CancellationToken cancellationToken);
    }

    internal interface ISingleObjectRetriever
    {
        /// <summary>
        /// Fetches one object by path and returns null when none is found.
        /// </summary>
        Task<AzureFilesObject?> GetSingleObject(ShareClient shareClient, AzureFilesStorageMessage storageMessage, string objectPath,
            CancellationToken cancellationToken = default);
    }
}
