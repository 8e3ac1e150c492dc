using Azure.Core;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents a factory for creating instances of the BlobServiceClient, BlobContainerClient, and BlobClient classes.
/// </summary>
public sealed class AzureBlobClientFactory : IAzureBlobClientFactory
{
    /// <summary>
    /// AZURE_BLOB_ENDPOINT replaces the public blob endpoint ({0} = the storage account), e.g. for a local server.
    /// </summary>
    public const string EndpointEnv = "AZURE_BLOB_ENDPOINT";

    /// <summary>
    /// AZURE_BLOB_AUTHORITY_HOST (an https address) replaces the identity platform's public address.
    /// </summary>
    public const string AuthorityHostEnv = "AZURE_BLOB_AUTHORITY_HOST";

    private readonly IManagedAesFactory _managedAesFactory;

    /// <summary>
    /// Initializes a new instance of the AzureBlobClientFactory class.
    /// </summary>
    /// <param name="managedAesFactory">The factory to create AES instance</param>
    /// <exception cref="ArgumentNullException">Thrown when the managedAesFactory is null.</exception>
    public AzureBlobClientFactory(IManagedAesFactory managedAesFactory)
    {
        // The AES factory is required because every client built here decrypts the stored client
        // secret.
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    /// <summary>
    /// Returns an instance of the default Blob Service Client.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <returns>The default Blob Service Client.</returns>
    public BlobServiceClient GetBlobServiceClient(AzureBlobCredentials azureBlobCredentials, BlobClientOptions? options = null)
    {
        // The account name is placed directly into the blob endpoint, for example "acct" gives
        // acct.blob.core.windows.net unless AZURE_BLOB_ENDPOINT names another address.
        Uri uri = Environment.GetEnvironmentVariable(EndpointEnv) is { Length: > 0 } endpoint
            ? new(string.Format(endpoint, azureBlobCredentials.StorageAccount))
            : new($"https://{azureBlobCredentials.StorageAccount}.blob.core.windows.net/");

        // The stored client secret is encrypted, so it is decrypted before a service-principal
        // credential is created.
        TokenCredential tokenCredential = new ClientSecretCredential(
            azureBlobCredentials.TenantId,
            azureBlobCredentials.ClientId, DecryptKey(azureBlobCredentials.ClientSecret),
            Environment.GetEnvironmentVariable(AuthorityHostEnv) is { Length: > 0 } host
                ? new ClientSecretCredentialOptions { AuthorityHost = new Uri(host), DisableInstanceDiscovery = true }
                : new ClientSecretCredentialOptions());

        return new BlobServiceClient(uri, tokenCredential, options);
    }

    /// <summary>
    /// Returns a new instance of the Blob container client.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <param name="containerName">The name of the container.</param>
    /// <returns>A new instance of the Blob container client.</returns>
    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentials azureBlobCredentials, string containerName)
    {
        // Each call builds a new service client and credential; nothing is cached between calls.
        BlobServiceClient blobServiceClient = GetBlobServiceClient(azureBlobCredentials);

        AzureBlobMonitoring.CountAuthenticationRequestsDebugOnly();

        return blobServiceClient.GetBlobContainerClient(containerName);
    }

    /// <summary>
    /// Creates and configures a BlobClient instance.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <param name="containerName">The name of the container.</param>
    /// <param name="blobName">The name of the blob.</param>
    /// <returns>A configured BlobClient instance.</returns>
    public BlobClient GetBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName)
    {
        BlobContainerClient blobContainerClient = GetBlobContainerClient(azureBlobCredentials, containerName);

        // This counts a second authentication on top of the one already counted inside
        // GetBlobContainerClient.
        AzureBlobMonitoring.CountAuthenticationRequestsDebugOnly();
        
        return blobContainerClient.GetBlobClient(blobName);
    }

    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentialsMessage azureBlobCredentials, string containerName) =>
        GetBlobContainerClient(azureBlobCredentials.ToAzureBlobCredentials(), containerName);

    public BlobClient GetBlobClient(AzureBlobCredentialsMessage azureBlobCredentials, string? containerName, string blobName) =>
        GetBlobClient(azureBlobCredentials.ToAzureBlobCredentials(), containerName, blobName);

    /// <summary>
    /// Creates and configures a BlockBlobClient instance.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <param name="containerName">The name of the container.</param>
    /// <param name="blobName">The name of the block blob.</param>
    /// <returns>A configured BlockBlobClient instance.</returns>
    public BlockBlobClient CreateBlockBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName)
    {
        BlobContainerClient blobContainerClient = GetBlobContainerClient(azureBlobCredentials, containerName);

        // As with GetBlobClient, one call is counted as two authentications.
        AzureBlobMonitoring.CountAuthenticationRequestsDebugOnly();

        return blobContainerClient.GetBlockBlobClient(blobName);
    }

    /// <summary>
    /// Creates and configures a PageBlobClient instance.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <param name="containerName">The name of the container.</param>
    /// <param name="blobName">The name of the page blob.</param>
    /// <returns>A configured PageBlobClient instance.</returns>
    public PageBlobClient CreatePageBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName)
    {
        BlobContainerClient blobContainerClient = GetBlobContainerClient(azureBlobCredentials, containerName);

        // As with GetBlobClient, one call is counted as two authentications.
        AzureBlobMonitoring.CountAuthenticationRequestsDebugOnly();

        return blobContainerClient.GetPageBlobClient(blobName);
    }

    /// <summary>
    /// Creates and configures an AppendBlobClient instance.
    /// </summary>
    /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
    /// <param name="containerName">The name of the container.</param>
    /// <param name="blobName">The name of the append blob.</param>
    /// <returns>A configured AppendBlobClient instance.</returns>
    public AppendBlobClient CreateAppendBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName)
    {
        BlobContainerClient blobContainerClient = GetBlobContainerClient(azureBlobCredentials, containerName);

        // As with GetBlobClient, one call is counted as two authentications.
        AzureBlobMonitoring.CountAuthenticationRequestsDebugOnly();
        
        return blobContainerClient.GetAppendBlobClient(blobName);
    }

    /// <summary>
    /// Decrypts the given encrypted key using AES managed encryption.
    /// </summary>
    /// <param name="key">The encrypted key to be decrypted.</param>
    /// <returns>The decrypted key.</returns>
    private string DecryptKey(string key)
    {
        // A fresh AES instance is created for each decryption.
        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();
        return managedAes.DecryptUtf8FromBase64(key);
    }
}
