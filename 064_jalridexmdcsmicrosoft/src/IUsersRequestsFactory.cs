using jalridex.mdcs.models;
using Microsoft.Graph.Models;
using User = Microsoft.Graph.Models.User;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// User requests. Credentials come as the storage's credentials or as the serialized credentials
/// message; select is a comma-separated list of user properties (Graph's defaults when null).
/// </summary>
public interface IUsersRequestsFactory
{
    IGraphApiRequest<IEnumerable<User>> GetUsers(StorageCredentials storageCredentials, string? select = null);
    IGraphApiRequest<IEnumerable<User>> GetUsers(string serializedCredentials, string? select = null);

    IGraphApiRequest<IEnumerable<User>> GetUsersByPrincipalName(StorageCredentials storageCredentials, string userPrincipalName);

    /// <summary>Users whose display name or principal name starts with the filter, at most top of them.</summary>
    IGraphApiRequest<IEnumerable<User>> SearchUsers(StorageCredentials storageCredentials, string filter, int top);

    /// <summary>At most one user: enough to show that users can be read.</summary>
    IGraphApiRequest<IEnumerable<User>> CheckIfUsersExists(StorageCredentials storageCredentials, string? select = null);

    /// <summary>Null when there is no such user.</summary>
    IGraphApiRequest<User?> GetUserById(string userId, StorageCredentials storageCredentials);
    IGraphApiRequest<User?> GetUserById(string userId, string serializedCredentials);
}
