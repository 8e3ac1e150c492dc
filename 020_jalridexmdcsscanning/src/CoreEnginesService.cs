/*
 * Fetches the list of scan engines from a MetaDefender Core server or its cloud variant over HTTP.
 * The single method checks the API key and builds the status URL for the server kind. It then
 * sends an authenticated GET, with any session cookie, through a client from the injected factory
 * and deserializes the reply into engine records. Failed or unreadable responses and transport
 * errors surface as FailedToRetrieveCoreEngines. The cookie is cleared from the client after every
 * attempt.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.scanning
{
    public sealed class CoreEnginesService : ICoreEnginesService
    {
        private readonly IRestClientFactory _restClientFactory;

        public CoreEnginesService(IRestClientFactory restClientFactory)
        {
            _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
        }

        public async Task<IEnumerable<CoreEnginesRest>> GetEnginesFromMetaDefenderCore(MetaDefenderCore metaDefenderCore, string? sessionCookie = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A null or empty key fails before any network call, and the message names the server
            // URL.
            if (string.IsNullOrEmpty(metaDefenderCore.ApiKey))
            {
                throw new MetadefenderCoreApiKeyMissingException(
                    "API Key missing for MetaDefender Core server " + metaDefenderCore.Url);
            }

            var url = UriUtils.CombineAsUri(new Uri(metaDefenderCore.Url),
                CoreConstants.GetEngineStatusEndpoint(metaDefenderCore.IsMdCloud()));

            var restClient = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
            var requestMessage = new RestRequest(HttpMethod.Get, url);

            requestMessage.Headers.Add(CoreConstants.ApiKeyHeader, metaDefenderCore.ApiKey);

            // The cookie is set on the client for this URL and must be removed afterwards, which
            // the finally block does even when the request fails.
            restClient.SetCookies(url, sessionCookie);

            try
            {
                using var responseMessage = await restClient
                    .SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, null, cancellationToken)
                    .ConfigureAwait(false);
                if (responseMessage.Content == null)
                    throw new FailedToRetrieveCoreEngines(
                        "Cannot retrieve engine information.\n" +
                        $"StatusCode: {responseMessage.StatusCode} " +
                        "\nNo Content.");

                // The body is read before the status check so that an error response's text can go
                // into the exception message.
                var responseJson = await responseMessage.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                if (!responseMessage.IsSuccessStatusCode)
                    throw new FailedToRetrieveCoreEngines(
                        $"Cannot retrieve engine information.\n" +
                        $"StatusCode: {responseMessage.StatusCode} \n" +
                        responseJson);
                // Cloud replies are unwrapped from their envelope, and a JSON null body yields
                // null instead of throwing.
                return metaDefenderCore.IsMdCloud()
                    ? JsonConvert.DeserializeObject<CoreEnginesCloud>(responseJson)?.Data
                    : JsonConvert.DeserializeObject<List<CoreEnginesRest>>(responseJson);
            }
            catch (HttpRequestException httpRequestException)
            {
                // Only transport failures are logged and wrapped here, so cancellation, JSON
                // errors and the exceptions thrown above propagate unchanged.
                Log.Error(httpRequestException, "GetEnginesFromMetaDefenderCore: An error has occurred");
                throw new FailedToRetrieveCoreEngines("CoreEnginesService: GetEnginesFromMetaDefenderCore Exception\n" +
                                                      "Exception Message: " +
                                                      httpRequestException.Message);
            }
            finally
            {
                restClient.ClearCookies(url);
            }
        }
    }
}
