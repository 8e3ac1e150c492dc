using System.Runtime.CompilerServices;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob.Tests;

/// <summary>
/// Clients on the Azurite blob server that .ci/servers.sh starts on 127.0.0.1:10000 (the factory under test builds
/// Entra-authenticated clients for *.blob.core.windows.net, which no local server can answer).
/// </summary>
internal sealed class AzuriteClientFactory : IAzureBlobClientFactory
{
    private readonly BlobServiceClient _service = new("UseDevelopmentStorage=true");

    [ModuleInitializer]
    internal static void SmallListingPages()
    {
        // Two blobs per listing page, so a listing of more blobs has to follow the continuation tokens.
        Environment.SetEnvironmentVariable("AZURE_BLOBS_PAGE_SIZE", "2");
        _ = AzureBlobSettings.ListResponsePageSize;
    }

    public static AzureBlobCredentials Credentials { get; } = new() { StorageAccount = "devstoreaccount1" };

    public async Task<string> NewContainer(string prefix = "t")
    {
        var name = $"{prefix}{Guid.NewGuid():N}";
        await _service.CreateBlobContainerAsync(name);
        return name;
    }

    public BlobServiceClient GetBlobServiceClient(AzureBlobCredentials azureBlobCredentials) => _service;
    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentials azureBlobCredentials, string containerName) => _service.GetBlobContainerClient(containerName);
    public BlobClient GetBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName) => GetBlobContainerClient(azureBlobCredentials, containerName).GetBlobClient(blobName);
    public BlockBlobClient CreateBlockBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName) => GetBlobContainerClient(azureBlobCredentials, containerName).GetBlockBlobClient(blobName);
    public PageBlobClient CreatePageBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName) => GetBlobContainerClient(azureBlobCredentials, containerName).GetPageBlobClient(blobName);
    public AppendBlobClient CreateAppendBlobClient(AzureBlobCredentials azureBlobCredentials, string containerName, string blobName) => GetBlobContainerClient(azureBlobCredentials, containerName).GetAppendBlobClient(blobName);
    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentialsMessage azureBlobCredentials, string containerName) => _service.GetBlobContainerClient(containerName);
    public BlobClient GetBlobClient(AzureBlobCredentialsMessage azureBlobCredentials, string? containerName, string blobName) => _service.GetBlobContainerClient(containerName).GetBlobClient(blobName);
}
