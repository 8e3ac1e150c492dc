using jalridex.mdcs.models;

namespace jalridex.mdcs.box;

public interface IBoxClientFactory
{
    /// <summary>
    /// The credentials may be null.
    /// </summary>
    Task<IBoxClient> CreateAdminClient(BoxCredentials? storageCredentials, CancellationToken cancellationToken = default);
    /// <summary>
    /// Builds a client acting as the given user, derived from an admin client.
    /// </summary>
    Task<IBoxClient> CreateUserClient(string userId, IBoxClient adminClient, CancellationToken cancellationToken = default);
    /// <summary>
    /// The same, from the credentials a storage message carries (encrypted as stored).
    /// </summary>
    Task<IBoxClient> CreateAdminClient(BoxCredentialsMessage storageCredentials, CancellationToken cancellationToken = default);
    Task<IBoxClient> CreateUserClient(BoxCredentialsMessage storageCredentials, string userId, CancellationToken cancellationToken = default);
}
