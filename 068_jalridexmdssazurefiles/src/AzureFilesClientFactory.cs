using Azure.Storage;
using Azure.Storage.Files.Shares;

namespace jalridex.mdss.azurefiles;

public interface IAzureFilesClientFactory
{
    ShareClient CreateShareClient(AzureFilesCredentialsMessage credentials, CancellationToken cancellationToken = default);

    ShareServiceClient CreateShareServiceClient(AzureFilesCredentialsMessage credentials, CancellationToken cancellationToken = default);
}

/// <summary>
/// Builds share (and account) clients authorised with the account's shared key. The service address is
/// AZURE_FILES_ENDPOINT with {0} standing for the account name (default: the public Azure endpoint).
/// </summary>
public sealed class AzureFilesClientFactory : IAzureFilesClientFactory
{
    private const string EndpointVariable = "AZURE_FILES_ENDPOINT";
    private const string DefaultEndpoint = "https://{0}.file.core.windows.net";

    public ShareClient CreateShareClient(AzureFilesCredentialsMessage credentials, CancellationToken cancellationToken = default) =>
        CreateShareServiceClient(credentials, cancellationToken).GetShareClient(credentials.ShareName);

    public ShareServiceClient CreateShareServiceClient(AzureFilesCredentialsMessage credentials, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var endpoint = string.Format(Environment.GetEnvironmentVariable(EndpointVariable) ?? DefaultEndpoint, credentials.AccountName);
        return new ShareServiceClient(new Uri(endpoint), new StorageSharedKeyCredential(credentials.AccountName, credentials.AccountKey));
    }
}
