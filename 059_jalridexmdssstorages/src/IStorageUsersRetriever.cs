namespace jalridex.mdss.storages;

/// <summary>
/// Reads users from a storage. Credentials are passed separately from the storage message.
/// </summary>
public interface IStorageUsersRetriever
{
    /// <summary>
    /// Retrieves a list of storage users from the specified storage, authenticating with the provided account credentials.
    /// </summary>
    /// <param name="storageMessage">The storage message containing details about the storage provider to connect to, including its name, protocol type, and connection information.</param>
    /// <param name="accountCredentials">The account credentials used to authenticate the connection to the storage provider.</param>
    /// <param name="filter">An optional filter to narrow down the list of users based on specific criteria.</param>
    Task<IEnumerable<StorageUser>> RetrieveStorageUsers(StorageMessage storageMessage, string accountCredentials,
        string filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves a specific storage user from the specified storage, authenticating with the provided account credentials.
    /// </summary>
    /// <param name="storageMessage">The storage message containing details about the storage provider to connect to, including its name, protocol type, and connection information.</param>
    /// <param name="accountCredentials">The account credentials used to authenticate the connection to the storage provider.</param>
    /// <param name="userId">Id of the user to be retrieved from the storage provider.</param>
    Task<StorageUser?> RetrieveStorageUserById(StorageMessage storageMessage, string accountCredentials,
        string userId, CancellationToken cancellationToken = default);
}
