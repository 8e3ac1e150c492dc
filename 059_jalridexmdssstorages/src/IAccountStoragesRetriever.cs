namespace jalridex.mdss.storages;

/// <summary>
/// Lists the storages that an account can reach.
/// </summary>
public interface IAccountStoragesRetriever
{
    /// <summary>
    /// Retrieves the available storages for a given account.
    /// </summary>
    /// <param name="accountMessage">Account information including protocol type, name, and credentials.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Task returns an enumerable of AccountStorage objects representing available storages.</returns>
    Task<IEnumerable<AccountStorage>> RetrieveAccountStorages(AccountMessage accountMessage,
        CancellationToken cancellationToken = default);
}
