using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for AzureFilesSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AzureFilesSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AzureFilesSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AzureFilesCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AzureFilesStorageMessage(name, sourceMessage, credentialsMessage).WithAccount(null)
            : null;
}
