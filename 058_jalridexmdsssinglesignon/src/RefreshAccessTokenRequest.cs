/*
 * Exchanges a refresh token for new tokens at a configured endpoint using the OAuth 2.0
 * refresh_token grant. All collaborators are checked for null when the object is built. Each
 * Execute call posts a form body that includes the decrypted client secret. An HTTP failure status
 * and an unreadable body both produce a response whose Result is Error, so neither case throws.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// Exchanges a refresh token at the provider's token endpoint (refresh_token grant).
/// </summary>
internal sealed class RefreshAccessTokenRequest : IRefreshAccessTokenRequest
{
    private readonly IRestClient _restClient;
    private readonly IManagedAes _managedAes;
    private readonly SsoConfig _ssoConfig;
    /// <summary>
    /// The token endpoint's URL is fixed for the life of the object.
    /// </summary>
    private readonly string _endpoint;

    public RefreshAccessTokenRequest(IRestClient restClient, IManagedAes managedAes, SsoConfig ssoConfig, string endpoint)
    {
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
        _managedAes = managedAes ?? throw new ArgumentNullException(nameof(managedAes));
        _ssoConfig = ssoConfig ?? throw new ArgumentNullException(nameof(ssoConfig));
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
    }

    public async Task<RefreshAccessTokenResponse> Execute(string accessToken, string refreshToken, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var httpRequest = new RestRequest(HttpMethod.Post, _endpoint);
        // The current access token is sent as a Bearer header, alongside the form credentials.
        httpRequest.AddHeader("Authorization", "Bearer " + accessToken);
        httpRequest.Content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "grant_type", "refresh_token" },
            { "client_id", _ssoConfig.ClientId },
            { "client_secret", _managedAes.DecryptUtf8FromBase64(_ssoConfig.ClientSecret) },
            { "refresh_token", refreshToken }
        });

        using var response = await _restClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead, null, cancellationToken).ConfigureAwait(false);
        // On a non-success status the body is never read; the caller only sees Error.
        if (!response.IsSuccessStatusCode)
        {
            return new RefreshAccessTokenResponse { Result = Response.ResultType.Error };
        }

        var refreshResponse = JsonParser<RefreshAccessTokenResponse>.Deserialize(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        if (refreshResponse is null)
        {
            return new RefreshAccessTokenResponse { Result = Response.ResultType.Error };
        }

        // Providers may omit a new refresh token; the caller's one stays valid.
        if (string.IsNullOrWhiteSpace(refreshResponse.RefreshToken))
        {
            refreshResponse.RefreshToken = refreshToken;
        }

        // On success the deserialized provider response is returned, with the refresh token filled
        // in when the provider left it empty.
        return refreshResponse;
    }
}
