using jalridex.mdcs.common;
using jalridex.mdss.alibaba;

namespace jalridex.mdss.discovery.alibabacloud.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for AlibabaCloudSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.AlibabaCloudSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<AlibabaCloudSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<AlibabaCloudCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new AlibabaCloudStorageMessage(name, sourceMessage, credentialsMessage)
            : null;
}
