/*
 * Exchanges an access token and refresh token for a new token response.
 */
namespace jalridex.mdss.singlesignon;

public interface IRefreshAccessTokenRequest
{
    Task<RefreshAccessTokenResponse> Execute(string accessToken, string refreshToken, CancellationToken cancellationToken = default);
}
