/*
 * Reads one endpoint URL from an OpenID Connect provider's discovery document. GetEndpoint fetches
 * the document under the given authority, parses it as JSON and returns the named property as a
 * string. It throws ArgumentException for a non-success status, a missing property or a null
 * value. The REST client is created once and reused for every call, and each response is disposed
 * in the finally block whether or not the lookup succeeded.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;

namespace jalridex.mdss.singlesignon;

public sealed class OpenIdConnectEndpointRetriever : IOpenIdConnectEndpointRetriever
{
    private readonly IRestClient _restClient;

    public OpenIdConnectEndpointRetriever(IRestClientFactory restClientFactory)
    {
        _restClient = restClientFactory.GetHttpClient(CertificateValidationType.SaveCertificate);
    }

    public async Task<string> GetEndpoint(string authority, string jsonProperty, CancellationToken cancellationToken = default)
    {
        HttpResponseMessage response = null;
        try
        {
            // The path is appended directly, so the authority is expected without a trailing
            // slash.
            using var httpRequest = new RestRequest(HttpMethod.Get, authority + "/.well-known/openid-configuration");
            response = await _restClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead, null, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new ArgumentException("Authority is invalid.", nameof(authority));
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var jObj = JObject.Parse(json);
            // Property names match case-sensitively.
            var resultEndpoint = jObj.TryGetValue(jsonProperty, StringComparison.Ordinal, out JToken endpointJToken);
            if (!resultEndpoint)
            {
                throw new ArgumentException("Property is invalid.", nameof(jsonProperty));
            }

            return (endpointJToken ?? throw new JsonException(nameof(endpointJToken))).Value<string>() ?? throw new ArgumentException("Property is invalid.", nameof(jsonProperty));
        }
        finally
        {
            response?.Dispose();
        }
    }
}
