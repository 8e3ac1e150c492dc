using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.amazonsdk.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs with the S3 SDK (see <see cref="StoragesRpcService"/>); a storage's
/// connection is tested by listing its bucket and folder with the account's credentials.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IAmazonClientFactory amazonClientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AwsSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AmazonSdkSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AmazonSdkCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AmazonSdkStorageMessage(name, sourceMessage, credentialsMessage)
            : null;

    /// <summary>
    /// The same bucket and folder (s3 bucket names are global, so storages of other accounts count too).
    /// </summary>
    protected override bool SameLocation(storages.StorageMessage storage, storages.StorageMessage other) =>
        JsonParser<AmazonSdkSourceMessage>.Deserialize(storage.Source) is { } a && JsonParser<AmazonSdkSourceMessage>.Deserialize(other.Source) is { } b &&
        a.BucketName == b.BucketName && (a.FolderLocation ?? string.Empty).Trim('/') == (b.FolderLocation ?? string.Empty).Trim('/');

    /// <summary>
    /// The files and subfolders of the storage's bucket folder.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var amazonStorage = (AmazonSdkStorageMessage)storage;
        using var client = amazonClientFactory.CreateAmazonS3Client(amazonStorage.AmazonSdkCredentials, cancellationToken);
        var content = new List<(string, string)>();
        await foreach (var (objects, folders) in objectsRetriever.GetObjectsRecursive(client, amazonStorage, new StorageDiscoveryInformation(), cancellationToken).ConfigureAwait(false))
        {
            content.AddRange(objects.Select(o => (o.Key, o.Key.Split('/')[^1])).Concat(folders.Select(f => (f, f.TrimEnd('/').Split('/')[^1]))));
        }

        return content;
    }

    /// <summary>
    /// The buckets the account's keys can list.
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken)
    {
        using var client = amazonClientFactory.CreateAmazonS3Client(JsonParser<AmazonSdkCredentialsMessage>.Deserialize(credentials), cancellationToken);
        return ((await client.ListBucketsAsync(cancellationToken).ConfigureAwait(false)).Buckets ?? []).Select(b => b.BucketName).ToList();
    }

    /// <summary>
    /// A storage on the whole bucket.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<AmazonSdkSourceMessage>.Serialize(new AmazonSdkSourceMessage { BucketName = unit });
}
