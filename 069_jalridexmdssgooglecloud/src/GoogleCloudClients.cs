/*
 * Connects stored Google Cloud credentials to Cloud Storage. ServiceAccountService resolves the
 * credential, and both the client factory and the signed-URL service start from it. Both also read
 * the same Endpoint override. That one setting changes where clients send requests and which host
 * the signed links point at.
 */
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace jalridex.mdss.googlecloud;

public interface IServiceAccountService
{
    Task<GoogleCredential> GetCredential(GoogleCloudCredentialsMessage credentials, CancellationToken cancellationToken = default);
}

/// <summary>
/// Turns stored credentials into a Google credential: the service-account key, else the application default.
/// </summary>
public sealed class ServiceAccountService : IServiceAccountService
{
    /// <summary>
    /// UseAdc, or a blank JSON key, selects the application default credential. Otherwise the JSON
    /// is parsed as the key.
    /// </summary>
    public async Task<GoogleCredential> GetCredential(GoogleCloudCredentialsMessage credentials, CancellationToken cancellationToken = default) =>
        credentials.UseAdc || string.IsNullOrWhiteSpace(credentials.Json)
            ? await GoogleCredential.GetApplicationDefaultAsync(cancellationToken).ConfigureAwait(false)
            : GoogleCredential.FromJson(credentials.Json);
}

public interface IGoogleCloudClientFactory
{
    Task<StorageClient> CreateGoogleCloudClient(GoogleCloudCredentialsMessage credentials, CancellationToken cancellationToken = default);
}

/// <summary>
/// Builds storage clients; GOOGLE_CLOUD_STORAGE_ENDPOINT (for example http://127.0.0.1:8011/) replaces the public service address.
/// </summary>
public sealed class GoogleCloudClientFactory(IServiceAccountService serviceAccountService) : IGoogleCloudClientFactory
{
    /// <summary>
    /// Read from the environment on every access. An unset or empty variable gives null, and a
    /// value that is not an absolute URI throws.
    /// </summary>
    internal static Uri? Endpoint =>
        Environment.GetEnvironmentVariable("GOOGLE_CLOUD_STORAGE_ENDPOINT") is { Length: > 0 } endpoint ? new Uri(endpoint) : null;

    public async Task<StorageClient> CreateGoogleCloudClient(GoogleCloudCredentialsMessage credentials, CancellationToken cancellationToken = default)
    {
        var builder = new StorageClientBuilder { Credential = await serviceAccountService.GetCredential(credentials, cancellationToken).ConfigureAwait(false) };
        if (Endpoint is { } endpoint)
        {
            builder.BaseUri = new Uri(endpoint, "storage/v1/").ToString();
        }

        return await builder.BuildAsync(cancellationToken).ConfigureAwait(false);
    }
}

public interface IPresignedUrlService
{
    Task<Uri> GeneratePreSignedUrl(GoogleCloudCredentialsMessage credentials, string bucketName, string objectName, CancellationToken cancellationToken = default);
}

/// <summary>
/// V4 signed GET links to single objects, valid for three days.
/// </summary>
public sealed class PresignedUrlService(IServiceAccountService serviceAccountService) : IPresignedUrlService
{
    public async Task<Uri> GeneratePreSignedUrl(GoogleCloudCredentialsMessage credentials, string bucketName, string objectName, CancellationToken cancellationToken = default)
    {
        var credential = await serviceAccountService.GetCredential(credentials, cancellationToken).ConfigureAwait(false);
        var options = UrlSigner.Options.FromDuration(TimeSpan.FromDays(3));
        if (GoogleCloudClientFactory.Endpoint is { } endpoint)
        {
            // Only the scheme and the host with its port come from the endpoint, and any path it
            // has is ignored. The credential still computes the signature.
            options = options.WithScheme(endpoint.Scheme).WithHost(endpoint.Authority);
        }

        var url = await UrlSigner.FromCredential(credential)
            .SignAsync(UrlSigner.RequestTemplate.FromBucket(bucketName).WithObjectName(objectName), options, cancellationToken).ConfigureAwait(false);
        return new Uri(url);
    }
}

public static class ObjectExtensions
{
    /// <summary>
    /// Uses the updated time, falls back to the creation time, and falls back to DateTime.MinValue
    /// when neither is set. The result is UTC.
    /// </summary>
    public static DateTime GetLastModifiedTime(this Object storageObject) =>
        storageObject.UpdatedDateTimeOffset?.UtcDateTime ?? storageObject.TimeCreatedDateTimeOffset?.UtcDateTime ?? DateTime.MinValue;
}
