using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs for Box (see <see cref="StoragesRpcService"/>).
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.BoxSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        BoxStorageMessage.Read(new JObject { ["Name"] = name, ["Source"] = source }.ToString(), new JObject { ["Id"] = string.Empty, ["Credentials"] = credentials }.ToString());
}
