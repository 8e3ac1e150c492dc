/*
 * Signs a link to one Azure Files file from the share client's credentials. Nothing is sent to the
 * service, so the returned task is already complete.
 */
using Azure.Storage.Sas;

namespace jalridex.mdss.azurefiles;

public interface IPresignedUrlService
{
    Task<string> GeneratePreSignedUrl(AzureFilesCredentialsMessage credentials, string objectPath, CancellationToken cancellationToken = default);
}

/// <summary>
/// Read-only SAS links to single files, valid for three days.
/// </summary>
public sealed class PresignedUrlService(IAzureFilesClientFactory azureFilesClientFactory) : IPresignedUrlService
{
    public Task<string> GeneratePreSignedUrl(AzureFilesCredentialsMessage credentials, string objectPath, CancellationToken cancellationToken = default)
    {
        // Leading slashes are trimmed so the path is taken relative to the share root; /docs/a.pdf
        // becomes docs/a.pdf.
        var fileClient = azureFilesClientFactory.CreateShareClient(credentials, cancellationToken)
            .GetRootDirectoryClient().GetFileClient(objectPath.TrimStart('/'));
        return Task.FromResult(fileClient.GenerateSasUri(ShareFileSasPermissions.Read, DateTimeOffset.UtcNow.AddDays(3)).ToString());
    }
}
