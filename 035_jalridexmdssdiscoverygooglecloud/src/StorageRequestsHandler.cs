using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for GoogleCloudSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.GoogleCloudSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<GoogleCloudSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<GoogleCloudCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new GoogleCloudStorageMessage(name, sourceMessage, credentialsMessage)
            : null;
}
