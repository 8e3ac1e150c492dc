using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs for Box (see <see cref="StoragesRpcService"/>).
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IBoxClientFactory boxClientFactory, IBoxValidatorFactory boxValidatorFactory)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.BoxSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        BoxStorageMessage.Read(new JObject { ["Name"] = name, ["Source"] = source }.ToString(), new JObject { ["Id"] = string.Empty, ["Credentials"] = credentials }.ToString());

    /// <summary>
    /// The users whose files the storage covers (a Box storage is its users' drives).
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var boxStorage = (BoxStorageMessage)storage;
        var adminClient = await boxClientFactory.CreateAdminClient(boxStorage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);
        return (await boxValidatorFactory.CreateBoxValidator(boxStorage).GetUsers(adminClient, cancellationToken).ConfigureAwait(false)).Select(u => (u.Id, u.Name)).ToList();
    }

    /// <summary>
    /// The credentials hold when the enterprise's admin can list its users.
    /// </summary>
    protected override async Task<bool> CredentialsHold(string credentials, CancellationToken cancellationToken)
    {
        var adminClient = await boxClientFactory.CreateAdminClient(JsonParser<BoxCredentialsMessage>.Deserialize(credentials), cancellationToken).ConfigureAwait(false);
        return await adminClient.UsersManager.GetEnterpriseUsersAsync(limit: 1).ConfigureAwait(false) is not null;
    }
}
