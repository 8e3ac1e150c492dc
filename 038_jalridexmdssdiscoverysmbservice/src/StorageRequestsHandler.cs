using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs for SMB shares (see <see cref="StoragesRpcService"/>).
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.Smb, 0)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        SmbStorageMessage.Read(new JObject { ["Name"] = name, ["Source"] = source }.ToString(), new JObject { ["Id"] = string.Empty, ["Credentials"] = credentials }.ToString());
}
