using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for GraphSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IUsersRequestsFactory usersRequestsFactory, IGroupsRequestsFactory groupsRequestsFactory)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.GraphSdk, 1)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<OneDriveStorageSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<OneDriveStorageCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new OneDriveStorageMessage(name, sourceMessage, credentialsMessage)
            : null;

    /// <summary>
    /// The tenant's users, whose drives the storage covers.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken) =>
        (await usersRequestsFactory.GetUsers(JsonParser<OneDriveStorageCredentialsMessage>.Serialize(((OneDriveStorageMessage)storage).OneDriveStorageCredentials)!, "id,displayName")
            .Execute(cancellationToken).ConfigureAwait(false)).Select(u => (u.Id!, u.DisplayName ?? u.Id!)).ToList();

    /// <summary>
    /// The tenant's groups (a storage may be limited to one group's members).
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken) =>
        (await groupsRequestsFactory.GetGroups(credentials, "id,displayName").Execute(cancellationToken).ConfigureAwait(false)).Select(g => g.DisplayName ?? g.Id!).ToList();

    /// <summary>
    /// A storage on the group's drives.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<OneDriveStorageSourceMessage>.Serialize(new OneDriveStorageSourceMessage { Group = unit });
}
