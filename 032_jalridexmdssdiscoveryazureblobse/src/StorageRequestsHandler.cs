using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.azureblob.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs with the Azure Blob SDK (see <see cref="StoragesRpcService"/>); a
/// storage's connection is tested by listing its container with the account's credentials.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IAzureBlobClientFactory azureBlobClientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AzureBlobSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AzureBlobSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AzureBlobCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AzureBlobStorageMessage(name, sourceMessage, credentialsMessage)
            : null;

    /// <summary>
    /// The same container of the same account (container names are unique only within a storage account).
    /// </summary>
    protected override bool SameLocation(storages.StorageMessage storage, storages.StorageMessage other) =>
        other.AccountId == storage.AccountId && JsonParser<AzureBlobSourceMessage>.Deserialize(storage.Source) is { } a &&
        JsonParser<AzureBlobSourceMessage>.Deserialize(other.Source) is { } b && a.Container == b.Container;

    /// <summary>
    /// The blobs and virtual folders at the top of the storage's container.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var blobStorage = (AzureBlobStorageMessage)storage;
        var container = azureBlobClientFactory.GetBlobContainerClient(blobStorage.AzureBlobCredentials, blobStorage.AzureBlobSource.Container);
        var content = new List<(string, string)>();
        await foreach (var (blobs, folders) in objectsRetriever.GetObjectsRecursive(container, new StorageDiscoveryInformation(), cancellationToken).ConfigureAwait(false))
        {
            content.AddRange(blobs.Select(b => (b.Name, b.Name)).Concat(folders.Select(f => (f, f.TrimEnd('/')))));
        }

        return content;
    }

    /// <summary>
    /// The containers of the account's storage account.
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken)
    {
        var client = azureBlobClientFactory.GetBlobServiceClient(JsonParser<AzureBlobCredentialsMessage>.Deserialize(credentials).ToAzureBlobCredentials());
        var containers = new List<string>();
        await foreach (var container in client.GetBlobContainersAsync(cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            containers.Add(container.Name);
        }

        return containers;
    }

    /// <summary>
    /// A storage on the whole container.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<AzureBlobSourceMessage>.Serialize(new AzureBlobSourceMessage { Container = unit });
}
