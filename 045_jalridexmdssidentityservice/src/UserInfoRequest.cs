/*
 * Checks an access token against a provider's user-info endpoint by sending an authenticated GET.
 * Only the status code matters: success gives an Ok response, and any other status gives Error
 * with the reason phrase. The response body is never read.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

internal sealed class UserInfoRequest : IUserInfoRequest
{
    private readonly HttpClient _restClient;
    private readonly string _endpoint;
    private readonly SsoConfigDto _ssoConfig;

    public UserInfoRequest(HttpClient restClient, SsoConfigDto ssoConfig, string endpoint)
    {
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        _ssoConfig = ssoConfig ?? throw new ArgumentNullException(nameof(ssoConfig));
    }

    public async Task<Response> Execute(string accessToken, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws before any request is built.
        cancellationToken.ThrowIfCancellationRequested();
        using var httpRequest = BuildHttpRequest(accessToken);
        // Transport failures and timeouts surface as exceptions from SendAsync, not as Error
        // responses.
        var response = await _restClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // A missing reason phrase becomes an empty message.
            return new Response() { Result = Response.ResultType.Error, ResponseMessage = response.ReasonPhrase ?? string.Empty };
        }

        return new Response() { Result = Response.ResultType.Ok };
    }

    private HttpRequestMessage BuildHttpRequest(string accessToken)
    {
        var httpRequest = new RestRequest(HttpMethod.Get, _endpoint ?? "");
        // All listed providers get the same bearer header; any other provider throws
        // ArgumentException out of Execute.
        switch (_ssoConfig.SsoProvider)
        {
            case SingleSignOnProvider.Okta or SingleSignOnProvider.Azure or SingleSignOnProvider.Auth0
                or SingleSignOnProvider.PingFederate or SingleSignOnProvider.Jalridex:
                httpRequest.Headers.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                break;
            default:
                throw new ArgumentException(nameof(_ssoConfig.SsoProvider));
        }

        return httpRequest;
    }
}
