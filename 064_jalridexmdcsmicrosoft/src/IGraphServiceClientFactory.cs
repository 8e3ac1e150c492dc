using jalridex.mdcs.models;
using Microsoft.Graph;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Builds Graph clients from a storage's credentials, whose client secret is stored encrypted.
/// </summary>
public interface IGraphServiceClientFactory
{
    /// <summary>The credentials must be OneDriveCredentials.</summary>
    GraphServiceClient Create(StorageCredentials storageCredentials);

    GraphServiceClient Create(GraphStorageCredentialsMessage credentials);

    /// <summary>The credentials as the storage messages carry them, serialized to JSON.</summary>
    GraphServiceClient Create(string serializedCredentials);

    /// <summary>
    /// False when Graph refuses to list users, groups or sites for these credentials (403); other
    /// failures, such as rejected credentials, throw MicrosoftGraphStorageException.
    /// </summary>
    Task<bool> ValidateStoragePermissions(StorageCredentials storageCredentials, CancellationToken cancellationToken = default);
}
