using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.models;

namespace jalridex.mdss.discovery.azureblob.service.Tests;

/// <summary>
/// Stands in for 003's AzureBlobClientFactory, which builds Entra-authenticated clients for *.blob.core.windows.net
/// that no local server answers: here the credentials' StorageAccount and ClientSecret are the account name and
/// shared key of the Azurite blob server on 127.0.0.1:10000, which checks them.
/// </summary>
internal sealed class AzuriteClientFactory : IAzureBlobClientFactory
{
    public const string Account = "devstoreaccount1";
    public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

    public BlobServiceClient GetBlobServiceClient(AzureBlobCredentials c) =>
        new(new Uri($"http://127.0.0.1:10000/{c.StorageAccount}"), new StorageSharedKeyCredential(c.StorageAccount, c.ClientSecret));
    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentials c, string containerName) => GetBlobServiceClient(c).GetBlobContainerClient(containerName);
    public BlobClient GetBlobClient(AzureBlobCredentials c, string containerName, string blobName) => GetBlobContainerClient(c, containerName).GetBlobClient(blobName);
    public BlockBlobClient CreateBlockBlobClient(AzureBlobCredentials c, string containerName, string blobName) => GetBlobContainerClient(c, containerName).GetBlockBlobClient(blobName);
    public PageBlobClient CreatePageBlobClient(AzureBlobCredentials c, string containerName, string blobName) => GetBlobContainerClient(c, containerName).GetPageBlobClient(blobName);
    public AppendBlobClient CreateAppendBlobClient(AzureBlobCredentials c, string containerName, string blobName) => GetBlobContainerClient(c, containerName).GetAppendBlobClient(blobName);
    public BlobContainerClient GetBlobContainerClient(AzureBlobCredentialsMessage c, string containerName) => GetBlobContainerClient(c.ToAzureBlobCredentials(), containerName);
    public BlobClient GetBlobClient(AzureBlobCredentialsMessage c, string? containerName, string blobName) => GetBlobClient(c.ToAzureBlobCredentials(), containerName!, blobName);
}

/// <summary>
/// Stands in for 003's PresignedUrlService, which signs with an Entra user delegation key that Azurite cannot issue
/// for shared-key clients: a read-only service SAS signed with the account key instead.
/// </summary>
internal sealed class AzuritePresignedUrlService(IAzureBlobClientFactory factory) : IPresignedUrlService
{
    public Task<Uri?> GeneratePreSignedUrl(string blobName, AzureBlobCredentialsMessage credentials, string? container, CancellationToken cancellationToken = default) =>
        Task.FromResult<Uri?>(factory.GetBlobClient(credentials, container, blobName)
            .GenerateSasUri(global::Azure.Storage.Sas.BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(1)));
}
