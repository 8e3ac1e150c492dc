namespace jalridex.mdcs.storages;

/// <summary>
/// Lists the users of one storage, the storage being fixed when the retriever is made.
/// </summary>
public interface IStorageUsersRetriever
{
    Task<IEnumerable<StorageUser>> RetrieveStorageUsers(string filter, CancellationToken cancellationToken = default);

    Task<string> RetrieveStorageUserNameById(string userId, CancellationToken cancellationToken = default);
}
