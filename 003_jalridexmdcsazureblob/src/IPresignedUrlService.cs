/*
 * Contract for producing a signed link to a blob; PresignedUrlService implements it with
 * read-only, three-day links.
 */
namespace jalridex.mdcs.azureblob
{
    public interface IPresignedUrlService
    {
        Task<Uri?> GeneratePreSignedUrl(string blobName, AzureBlobCredentialsMessage credentials, string? container, CancellationToken cancellationToken = default);
    }
}
