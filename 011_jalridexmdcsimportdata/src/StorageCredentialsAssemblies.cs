/*
 * Pairs the five current credential type names with the names of their Legacy213 credential
 * classes, and keeps the same pairing swapped for lookups in the opposite direction.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

internal static class StorageCredentialsAssemblies
{
    /// <summary>
    /// Keys are literal strings in the "Namespace.Type, Assembly" form, so they stay fixed even if
    /// the current model classes are renamed or moved.
    /// </summary>
    private const string AmazonS3StorageCredentialsAssemblyFullyQualifiedName = "jalridex.mdcs.models.AmazonS3Credentials, jalridex.mdcs.models";
    private const string OneDriveStorageCredentialsAssemblyFullyQualifiedName = "jalridex.mdcs.models.OneDriveCredentials, jalridex.mdcs.models";
    private const string BoxStorageCredentialsAssemblyFullyQualifiedName = "jalridex.mdcs.models.BoxCredentials, jalridex.mdcs.models";
    private const string SmbCompatibleStorageCredentialsAssemblyFullyQualifiedName = "jalridex.mdcs.models.SmbCredentials, jalridex.mdcs.models";
    private const string AzureBlobStorageCredentialsAssemblyFullyQualifiedName = "jalridex.mdcs.models.AzureBlobCredentials, jalridex.mdcs.models";

    /// <summary>
    /// Values are computed from typeof once, at type initialization, and all five are distinct,
    /// which the reverse map needs.
    /// </summary>
    internal static readonly IDictionary<string, string> V213StoragesCredentialsDictionary = new Dictionary<string, string>
    {
        { AmazonS3StorageCredentialsAssemblyFullyQualifiedName, $"{typeof(AmazonS3CredentialsLegacy213).FullName}, {typeof(AmazonS3CredentialsLegacy213).Assembly.GetName().Name}" },
        { OneDriveStorageCredentialsAssemblyFullyQualifiedName, $"{typeof(OneDriveCredentialsLegacy213).FullName}, {typeof(OneDriveCredentialsLegacy213).Assembly.GetName().Name}" },
        { BoxStorageCredentialsAssemblyFullyQualifiedName, $"{typeof(BoxCredentialsLegacy213).FullName}, {typeof(BoxCredentialsLegacy213).Assembly.GetName().Name}" },
        { SmbCompatibleStorageCredentialsAssemblyFullyQualifiedName, $"{typeof(SmbCredentialsLegacy213).FullName}, {typeof(SmbCredentialsLegacy213).Assembly.GetName().Name}" },
        { AzureBlobStorageCredentialsAssemblyFullyQualifiedName, $"{typeof(AzureBlobCredentialsLegacy213).FullName}, {typeof(AzureBlobCredentialsLegacy213).Assembly.GetName().Name}" }
    };

    /// <summary>
    /// Must stay below the forward map: static initializers run in text order, and placed above it
    /// the forward map would still be null.
    /// </summary>
    internal static readonly IDictionary<string, string> V213StoragesCredentialsDictionaryReverse = V213StoragesCredentialsDictionary.SwitchKeyWithValue();
}
