using jalridex.mdcs.common;
using jalridex.mdss.alibaba;

namespace jalridex.mdss.discovery.alibabacloud.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for AlibabaCloudSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IAlibabaCloudClientFactory alibabaCloudClientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AlibabaCloudSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AlibabaCloudSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AlibabaCloudCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AlibabaCloudStorageMessage(name, sourceMessage, credentialsMessage)
            : null;

    /// <summary>
    /// The objects and folders of the storage's bucket folder.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var alibabaStorage = (AlibabaCloudStorageMessage)storage;
        var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorage.AlibabaCloudCredentials).ConfigureAwait(false);
        return objectsRetriever.GetObjectsRecursive(client, alibabaStorage, new StorageDiscoveryInformation(), cancellationToken)
            .SelectMany(page => page.objectSummaries.Select(o => (o.Key, o.Key.Split('/')[^1])).Concat(page.commonPrefixes.Select(p => (p, p.TrimEnd('/').Split('/')[^1]))))
            .ToList();
    }

    /// <summary>
    /// The buckets the account's access key lists.
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken) =>
        (await alibabaCloudClientFactory.CreateAlibabaCloudClient(JsonParser<AlibabaCloudCredentialsMessage>.Deserialize(credentials)).ConfigureAwait(false))
            .ListBuckets().Select(b => b.Name).ToList();

    /// <summary>
    /// A storage on the whole bucket.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<AlibabaCloudSourceMessage>.Serialize(new AlibabaCloudSourceMessage { BucketName = unit });
}
