/*
 * Builds download details for a Box file. The address is the SDK files endpoint followed by the
 * object ID and /content, and a Bearer header carries the client's current access token. One
 * overload uses a client the caller already has; the other first creates a user client from
 * credentials and a user ID.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.box;

public sealed class PresignedUrlService : IPresignedUrlService
{
    private readonly IBoxClientFactory _boxClientFactory;

    public PresignedUrlService(IBoxClientFactory boxClientFactory)
    {
        _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
    }

    public RestDownloadObjectInformation GeneratePreSignedUrl(IBoxClient boxClient,
        string objectId,
        long length,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The caller's length is passed through unchanged.
        return GetRestDownloadObjectInformation(boxClient, objectId, cancellationToken, length);
    }

    public async Task<RestDownloadObjectInformation> GeneratePreSignedUrl(BoxCredentialsMessage credentials,
        string objectId,
        string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var userClient = await _boxClientFactory.CreateUserClient(credentials, userId, cancellationToken)
            .ConfigureAwait(false);

        // No length is passed here, so the result reports length 0.
        return GetRestDownloadObjectInformation(userClient, objectId, cancellationToken);
    }

    private static RestDownloadObjectInformation GetRestDownloadObjectInformation(
        IBoxClient boxClient,
        string objectId,
        CancellationToken cancellationToken,
        long length = 0)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The token is read once here, so the header holds the value it had at call time.
        var accessToken = boxClient.AuthRepository.Session.AccessToken;

        // objectId is put into the path without escaping; the files address is the SDK's (its API host).
        var uriToDownload = $"{boxClient.Config.FilesEndpointUri}{objectId}/content";

        // Example: with an endpoint ending in "files/" and ID "123", the address ends in
        // "files/123/content"; the token travels only in the Authorization header, never in the
        // address.
        var restDownloadObjectInformation = new RestDownloadObjectInformation(new Uri(uriToDownload), length)
        {
            Headers = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {accessToken}" }
            }
        };

        return restDownloadObjectInformation;
    }
}
