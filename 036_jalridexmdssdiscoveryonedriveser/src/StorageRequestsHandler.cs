using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for GraphSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.GraphSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<OneDriveStorageSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<OneDriveStorageCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new OneDriveStorageMessage(name, sourceMessage, credentialsMessage)
            : null;
}
