using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for AzureFilesSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IAzureFilesClientFactory azureFilesClientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AzureFilesSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AzureFilesSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AzureFilesCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AzureFilesStorageMessage(name, sourceMessage, credentialsMessage).WithAccount(null)
            : null;

    /// <summary>
    /// The files and subdirectories of the storage's share folder.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var filesStorage = (AzureFilesStorageMessage)storage;
        var shareClient = azureFilesClientFactory.CreateShareClient(filesStorage.AzureFilesCredentials, cancellationToken);
        var content = new List<(string, string)>();
        await foreach (var (files, folders) in objectsRetriever.GetObjectsRecursive(shareClient, filesStorage, new StorageDiscoveryInformation(), cancellationToken).ConfigureAwait(false))
        {
            content.AddRange(files.Select(f => (f.Path, f.Name)).Concat(folders.Select(f => (f, f.TrimEnd('/').Split('/')[^1]))));
        }

        return content;
    }

    /// <summary>
    /// The shares of the account, when its key opens it.
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken)
    {
        var client = azureFilesClientFactory.CreateShareServiceClient(JsonParser<AzureFilesCredentialsMessage>.Deserialize(credentials), cancellationToken);
        var shares = new List<string>();
        await foreach (var share in client.GetSharesAsync(cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            shares.Add(share.Name);
        }

        return shares;
    }

    /// <summary>
    /// A storage on the whole share.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<AzureFilesSourceMessage>.Serialize(new AzureFilesSourceMessage { ShareName = unit });
}
