/*
 * Contract for building a direct download address and auth header for a Box object, either from an
 * existing client or from credentials plus a user ID.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.box;

public interface IPresignedUrlService
{
    RestDownloadObjectInformation GeneratePreSignedUrl(IBoxClient boxClient, string objectId, long length, CancellationToken cancellationToken = default);

    Task<RestDownloadObjectInformation> GeneratePreSignedUrl(
        BoxCredentialsMessage credentials,
        string objectId,
        string userId,
        CancellationToken cancellationToken = default);
}
