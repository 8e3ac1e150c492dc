using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.azureblob.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs with the Azure Blob SDK (see <see cref="StoragesRpcService"/>); a
/// storage's connection is tested by listing its container with the account's credentials.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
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
}
