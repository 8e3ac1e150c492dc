/*
 * Fetches the engine list from a scan instance over HTTP and merges it with the per-engine details
 * already stored in the file's scan result. Handle first builds a fallback list from the stored
 * scan details alone. It then calls the cloud or on-premises engine endpoint with the API key and
 * session cookie, parses the JSON in ParseEngines and merges it in MapEnginesFromScanResults. A
 * missing key, a non-success status, a body that parses to null or a transport error each return a
 * Failed response that still carries the fallback list, so callers keep stored engine names and
 * definition times.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.scanning
{
    internal class GetEnginesFromScanInstanceQueryHandler : IRequestHandler<GetEnginesFromScanInstanceQueryRequest, GetEnginesFromScanInstanceQueryResponse>
    {
        private IHttpClientFactory _restClientFactory;

        public GetEnginesFromScanInstanceQueryHandler(IHttpClientFactory restClientFactory)
        {
            _restClientFactory = restClientFactory;
        }

        public async Task<GetEnginesFromScanInstanceQueryResponse> Handle(GetEnginesFromScanInstanceQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ScanInstanceDto scanInstance = request.ScanInstance;

            using HttpClient httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
            // The path depends on IsMdCloud because cloud and on-premises instances expose engine
            // status at different endpoints, and ParseEngines later reads the response shape that
            // matches the same check.
            Uri requestUrl = new Uri(scanInstance.Url).CombineAsUri(scanInstance.IsMdCloud() ? ScanInstanceConstants.GetEngineStatusEndpoint(true) : ScanInstanceConstants.GetEngineStatusEndpoint(false));
            // Fallback list built from the stored scan details only, with empty versions. It is
            // null if the scan result or any link down to ScanDetails is null, and that null is
            // then passed on as CoreEngines on every failure path.
            List<CoreEngine> defaultEnginesResult = request.File.ScanResult?.ScanResults?.ScanDetails?.Select(e => new CoreEngine
            {
                EngineId = e.EngId,
                DbVersion = string.Empty,
                EngineVersion = string.Empty,
                DefinitionTime = string.IsNullOrWhiteSpace(e.DefTime) ? string.Empty : e.DefTime,
                EngineName = e.EngineName
            }).ToList();
            using RestRequest restRequest = new RestRequest(HttpMethod.Get, requestUrl);
            restRequest.AddHeader("apikey", request.ScanInstance.ApiKey);
            restRequest.AddCookie(request.SessionCookie);

            try
            {
                // The missing key is thrown inside the try, so the matching catch turns it into a
                // Failed response with the fallback list instead of letting it escape Handle.
                if (string.IsNullOrEmpty(scanInstance.ApiKey))
                {
                    throw new ScanInstanceApiKeyMissingException($"API Key missing for Scan Instance {request.ScanInstance.Url}");
                }

                using HttpResponseMessage apiResponse = await httpClient.SendAsync(restRequest, cancellationToken);
                // The body is read before the status check so that a failed call can put the
                // server's reply into the error message.
                string responseJson = await apiResponse.Content.ReadAsStringAsync(cancellationToken);

                if (!apiResponse.IsSuccessStatusCode)
                {
                    return CreateErrorResponse(defaultEnginesResult, apiResponse, responseJson);
                }

                IEnumerable<CoreEnginesRest> engines = ParseEngines(scanInstance, responseJson);
                // Null means the body deserialized to nothing, which is handled the same way as a
                // non-success status.
                if (engines == null)
                {
                    return CreateErrorResponse(defaultEnginesResult, apiResponse, responseJson);
                }

                IEnumerable<CoreEngine> mappedEngines = MapEnginesFromScanResults(request, engines);

                return new GetEnginesFromScanInstanceQueryResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    CoreEngines = mappedEngines
                };
            }
            catch (HttpRequestException ex)
            {
                return HandleHttpRequestException(defaultEnginesResult, ex);
            }
            catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                // A TaskCanceledException without caller cancellation, such as an HttpClient
                // timeout, is wrapped and handled as a transport error. When the caller did
                // cancel, the filter is false and the exception propagates.
                return HandleHttpRequestException(defaultEnginesResult, new HttpRequestException(ex.Message, ex));
            }
            catch (FailedToRetrieveCoreEngines ex)
            {
                return HandleFailedToRetrieveCoreEngines(request, defaultEnginesResult, ex);
            }
            catch (ScanInstanceApiKeyMissingException ex)
            {
                return HandleApiKeyMissingException(request, defaultEnginesResult, ex);
            }
        }

        /// <summary>
        /// Cloud instances wrap the engines in a Data property while other instances return a bare
        /// JSON array. In both cases null is returned if the body deserializes to null.
        /// </summary>
        private static IEnumerable<CoreEnginesRest>? ParseEngines(ScanInstanceDto scanInstance, string responseJson)
        {
            if (scanInstance.IsMdCloud())
            {
                CoreEnginesCloud? allEngines = JsonParser<CoreEnginesCloud>.Deserialize(responseJson);
                return allEngines == null ? null : [.. allEngines.Data];
            }

            List<CoreEnginesRest>? resultList = JsonParser<List<CoreEnginesRest>>.Deserialize(responseJson);
            return resultList?.ToArray<CoreEnginesRest>();
        }

        /// <summary>
        /// Drops abandoned engines and merges duplicate entries by EngId, taking for each version
        /// the first non-blank value in the group: two entries for one id, one with a blank DbVer
        /// and one with a filled DbVer, yield the filled value. Name and definition time prefer the
        /// stored scan result, with the instance's first non-blank name as the fallback. The query
        /// is deferred, so it runs each time CoreEngines is enumerated.
        /// </summary>
        private static IEnumerable<CoreEngine> MapEnginesFromScanResults(GetEnginesFromScanInstanceQueryRequest request, IEnumerable<CoreEnginesRest> engines)
        {
            return engines
                .Where(e => !e.Abandoned)
                .GroupBy(e => e.EngId)
                .Select(engine =>
                {
                    // Find returns the first stored detail with the same id, or null when the
                    // engine was not part of the file's scan.
                    jalridex.mdss.core.infrastructure.EngineResult? engineFromScanResult = request.File.ScanResult?.ScanResults?.ScanDetails?.Find((jalridex.mdss.core.infrastructure.EngineResult e) => e.EngId == engine.Key);
                    return new CoreEngine
                    {
                        EngineId = engine.Key,
                        DbVersion = engine.FirstOrDefault((CoreEnginesRest e) => !string.IsNullOrWhiteSpace(e.DbVer))?.DbVer,
                        EngineVersion = engine.FirstOrDefault((CoreEnginesRest e) => !string.IsNullOrWhiteSpace(e.EngineVersion))?.EngineVersion,
                        DefinitionTime = GetDefinitionTime(engineFromScanResult),
                        EngineName = string.IsNullOrWhiteSpace(engineFromScanResult?.EngineName) ? engine.FirstOrDefault((CoreEnginesRest e) => !string.IsNullOrWhiteSpace(e.EngName))?.EngName : engineFromScanResult.EngineName
                    };
                });
        }

        /// <summary>
        /// A blank or missing definition time becomes an empty string, the same value the fallback
        /// list uses.
        /// </summary>
        private static string GetDefinitionTime(jalridex.mdss.core.infrastructure.EngineResult? engineFromScanResult)
        {
            return !string.IsNullOrWhiteSpace(engineFromScanResult?.DefTime)
                ? engineFromScanResult.DefTime
                : string.Empty;
        }

        private static GetEnginesFromScanInstanceQueryResponse HandleApiKeyMissingException(
            GetEnginesFromScanInstanceQueryRequest request,
            IEnumerable<CoreEngine>? defaultEnginesResult,
            ScanInstanceApiKeyMissingException ex)
        {
            // Logged as a warning, with the file's display name, rather than as an error.
            Log.Warning(ex, "{Handler} Cannot get engines from MD Core for file {FileName}",
                nameof(GetEnginesFromScanInstanceQueryHandler), request.File.ScanResult?.FileInfo.DisplayName);
            return new GetEnginesFromScanInstanceQueryResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                CoreEngines = defaultEnginesResult,
                Exception = ex
            };
        }

        private static GetEnginesFromScanInstanceQueryResponse HandleFailedToRetrieveCoreEngines(
            GetEnginesFromScanInstanceQueryRequest request,
            IEnumerable<CoreEngine>? defaultEnginesResult,
            FailedToRetrieveCoreEngines ex)
        {
            // The log carries the scan instance's own template and data objects rather than the
            // file name.
            TemplateLog logInfo = request.ScanInstance.GetLogInfo();
            Log.Error(ex, "{Handler} FileProcessor: GetEnginesFromScanInstance Failed \n {Template}, {DataObjects}",
                nameof(GetEnginesFromScanInstanceQueryHandler), logInfo.Template, logInfo.DataObjects);
            return new GetEnginesFromScanInstanceQueryResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                CoreEngines = defaultEnginesResult,
                Exception = ex
            };
        }

        private static GetEnginesFromScanInstanceQueryResponse HandleHttpRequestException(
            IEnumerable<CoreEngine>? defaultEnginesResult,
            HttpRequestException ex)
        {
            Log.Error(ex, "{Handler}: An error has occurred", nameof(GetEnginesFromScanInstanceQueryHandler));
            return new GetEnginesFromScanInstanceQueryResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                CoreEngines = defaultEnginesResult,
                Exception = ex
            };
        }

        /// <summary>
        /// Wraps the status code and raw body in a FailedToRetrieveCoreEngines that is returned,
        /// not thrown, and not logged here.
        /// </summary>
        private static GetEnginesFromScanInstanceQueryResponse CreateErrorResponse(
            IEnumerable<CoreEngine>? defaultEnginesResult,
            HttpResponseMessage responseMessage,
            string responseJson)
        {
            return new GetEnginesFromScanInstanceQueryResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                CoreEngines = defaultEnginesResult,
                Exception = new FailedToRetrieveCoreEngines("Cannot retrieve engine information.\n" +
                                                            $"StatusCode: {responseMessage.StatusCode} \n" + responseJson)
            };
        }
    }
}
