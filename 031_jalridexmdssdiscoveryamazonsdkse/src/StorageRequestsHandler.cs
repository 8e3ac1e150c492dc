using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.amazonsdk.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs with the S3 SDK (see <see cref="StoragesRpcService"/>); a storage's
/// connection is tested by listing its bucket and folder with the account's credentials.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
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
}
