/*
 * Performs an OAuth refresh-token grant against a provider's token endpoint. Execute builds a
 * form-encoded POST with the client credentials and refresh token, sends it, and deserializes the
 * JSON body into a RefreshAccessTokenResponse. The stored client secret is decrypted each time a
 * request is built. Non-success status codes and bodies that deserialize to null come back as an
 * Error result instead of throwing.
 */
using System.Net;
using System.Text.Json;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

internal sealed class RefreshAccessTokenRequest : IRefreshAccessTokenRequest
{
    private readonly HttpClient _restClient;
    private readonly IManagedAes _managedAes;
    private readonly SsoConfigDto _ssoConfig;
    private readonly string _endpoint;

    public RefreshAccessTokenRequest(HttpClient restClient, IManagedAes managedAes, SsoConfigDto ssoConfig, string endpoint)
    {
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
        _managedAes = managedAes ?? throw new ArgumentNullException(nameof(managedAes));
        _ssoConfig = ssoConfig ?? throw new ArgumentNullException(nameof(ssoConfig));
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
    }

    public async Task<RefreshAccessTokenResponse> Execute(string accessToken, string refreshToken, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var httpRequest = BuildHttpRequest(accessToken, refreshToken);
        var response = await _restClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The Error result carries no status code or body details from the provider.
            return new() { Result = Response.ResultType.Error };
        }

        var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        var refreshResponse = JsonParser<RefreshAccessTokenResponse>.Deserialize(json);
        if (refreshResponse is null)
        {
            return new() { Result = Response.ResultType.Error };
        }

        // OAuth lets a provider omit refresh_token when it does not rotate it; the token that was
        // sent is copied in so the caller still has one to store.
        if (string.IsNullOrWhiteSpace(refreshResponse.RefreshToken))
        {
            refreshResponse.RefreshToken = refreshToken;
        }

        return refreshResponse;
    }

    private HttpRequestMessage BuildHttpRequest(string accessToken, string refreshToken)
    {
        // The client secret is kept encrypted as Base64 in the config and is decrypted only when
        // the request is built.
        var clientSecret = _managedAes.DecryptUtf8FromBase64(_ssoConfig.ClientSecret);
        var httpRequest = new RestRequest(HttpMethod.Post, _endpoint ?? "");

        switch (_ssoConfig.SsoProvider)
        {
            // Every listed provider gets the same request shape. Any other provider value throws
            // ArgumentException, which propagates out of Execute.
            case SingleSignOnProvider.Okta or SingleSignOnProvider.Azure or SingleSignOnProvider.Auth0
                or SingleSignOnProvider.PingFederate or SingleSignOnProvider.Jalridex:
                var tokenRequestParams = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" }, { "client_id", _ssoConfig.ClientId }, { "client_secret", clientSecret }, { "refresh_token", refreshToken }
                };

                var tokenRequest = new FormUrlEncodedContent(tokenRequestParams);
                // The current access token also goes in a bearer Authorization header, alongside
                // the client credentials in the form body.
                httpRequest.Headers.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                httpRequest.Content = tokenRequest;
                break;
            default:
                throw new ArgumentException(nameof(_ssoConfig.SsoProvider));
        }

        return httpRequest;
    }
}
