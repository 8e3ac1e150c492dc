/*
 * Contracts for Google Cloud Storage discovery: reporting an object's outcome, building object
 * information, listing a bucket folder by folder, and fetching one object by key. Object is
 * aliased to the Google storage data type, so in this file it does not mean System.Object.
 */
using Google.Cloud.Storage.V1;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace jalridex.mdss.discovery.googlecloud.service;

internal interface IObjectDiscoveredHandler
{
    /// <summary>
    /// The success path takes the listed storage object together with its storage and scan;
    /// objectId is optional.
    /// </summary>
    Task HandleObjectDiscoveryFinished(Object discoveredObject, GoogleCloudStorageMessage storageMessage, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, string? objectId = null, CancellationToken cancellationToken = default);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(Object storageObject, string scanId, string? objectId = null);
}

internal interface IObjectsRetriever
{
    /// <summary>
    /// Each yielded item pairs the objects of one page with the folder keys found on it.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<Object> Objects, IEnumerable<string> FolderKeys)> GetObjectsRecursive(StorageClient client,
        GoogleCloudStorageMessage storageMessage, DiscoveryInformation discoveryInformation, CancellationToken cancellationToken = default);
}

internal interface ISingleObjectRetriever
{
    /// <summary>
    /// Looks up one object by its key and returns null when there is none.
    /// </summary>
    Task<Object?> GetSingleObject(StorageClient client, GoogleCloudStorageMessage storageMessage, string objectKey,
        CancellationToken cancellationToken = default);
}
