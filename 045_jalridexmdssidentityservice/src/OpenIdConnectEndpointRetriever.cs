/*
 * Looks up one endpoint URL of an OpenID Connect provider by fetching the authority's discovery
 * document and reading the matching property from it. The enum value is mapped to its JSON name
 * before any network call, so an unsupported value fails without sending a request.
 */
using System.Text.Json;

using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

/// <inheritdoc />
public sealed class OpenIdConnectEndpointRetriever(IHttpClientFactory restClientFactory) : IOpenIdConnectEndpointRetriever
{
    private readonly HttpClient _restClient = restClientFactory.CreateClient(HttpClientName.BasicClient);

    /// <inheritdoc />
    public async Task<string> GetEndpoint(string authority, OpenIdConnectEndpoint endpoint, CancellationToken cancellationToken = default)
    {
        // Declared outside the try so the finally block can dispose the response even when reading
        // or parsing throws.
        HttpResponseMessage? response = null;
        try
        {
            var jsonProperty = endpoint switch
            {
                OpenIdConnectEndpoint.AuthorizationEndpoint => "authorization_endpoint",
                OpenIdConnectEndpoint.TokenEndpoint => "token_endpoint",
                OpenIdConnectEndpoint.UserInfoEndpoint => "userinfo_endpoint",
                _ => throw new ArgumentException(@"Property is invalid.", nameof(endpoint))
            };

            using var httpRequest = new RestRequest(HttpMethod.Get, $"{authority}/.well-known/openid-configuration");
            response = await _restClient.SendAsync(httpRequest, cancellationToken);
            // Any non-success status from the discovery document is reported as an invalid
            // authority.
            if (!response.IsSuccessStatusCode)
            {
                throw new ArgumentException(@"Authority is invalid.", nameof(authority));
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            var root = JsonDocument.Parse(json).RootElement;
            var propertyElement = root.GetProperty(jsonProperty);
            // A property present with a JSON null value throws JsonException, a missing property
            // makes GetProperty throw KeyNotFoundException, and a non-string value makes GetString
            // throw.
            var retVal = propertyElement.ValueKind == JsonValueKind.Null ? throw new JsonException(nameof(propertyElement)) : propertyElement.GetString();
            return retVal ?? throw new ArgumentException(@"Property is invalid.", nameof(endpoint));
        }
        finally
        {
            response?.Dispose();
        }
    }
}
