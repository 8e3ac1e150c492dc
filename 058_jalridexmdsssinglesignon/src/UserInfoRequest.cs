/*
 * Sends a GET to the configured userinfo endpoint with the access token as a bearer header and
 * turns the HTTP status into a Response. The body is never read, and a failed status carries its
 * reason phrase.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// Checks an access token against the provider's userinfo endpoint; only the status is read.
/// </summary>
internal sealed class UserInfoRequest : IUserInfoRequest
{
    private readonly IRestClient _restClient;
    private readonly string _endpoint;

    public UserInfoRequest(IRestClient restClient, IManagedAes managedAes, SsoConfig ssoConfig, string endpoint)
    {
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
    }

    public async Task<Response> Execute(string accessToken, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws here, before any request is built, instead of
        // producing an error Response.
        cancellationToken.ThrowIfCancellationRequested();

        using var httpRequest = new RestRequest(HttpMethod.Get, _endpoint);
        httpRequest.AddHeader("Authorization", "Bearer " + accessToken);
        using var response = await _restClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead, null, cancellationToken).ConfigureAwait(false);
        // A null ReasonPhrase becomes an empty string, so error responses never carry a null
        // message.
        return response.IsSuccessStatusCode
            ? new Response { Result = Response.ResultType.Success }
            : new Response { Result = Response.ResultType.Error, ResponseMessage = response.ReasonPhrase ?? string.Empty };
    }
}
