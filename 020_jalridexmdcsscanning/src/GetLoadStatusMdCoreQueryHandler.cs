/*
 * Probes a scan instance's readiness endpoint and turns the outcome into a response with a result,
 * a message key and a message. A successful reply is deserialized into ScanInstanceHealthStatus. A
 * null parse or a non-success status is reported as a generic error. Any exception thrown inside
 * the try, including a cancellation raised during the call, is reported as the instance being
 * unreachable.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning;

public sealed class GetLoadStatusMdCoreQueryHandler : IRequestHandler<GetLoadStatusMdCoreQueryRequest, GetLoadStatusMdCoreQueryResponse>
{
    private IHttpClientFactory _restClientFactory;

    public GetLoadStatusMdCoreQueryHandler(IHttpClientFactory restClientFactory)
    {
        _restClientFactory = restClientFactory;
    }

    public async Task<GetLoadStatusMdCoreQueryResponse> Handle(GetLoadStatusMdCoreQueryRequest request, CancellationToken cancellationToken)
    {
        // Cancellation requested before the call starts is thrown here, outside the try, so it
        // reaches the caller instead of being reported as unreachable.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using RestRequest restRequest = CreateRestRequest(request);
            HttpClient httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);

            // A reply slower than 50 seconds makes SendAsync throw, and the catch below reports
            // that as unreachable.
            httpClient.Timeout = TimeSpan.FromSeconds(50);

            using HttpResponseMessage responseMessage = await httpClient.SendAsync(restRequest, cancellationToken);

            if (responseMessage.IsSuccessStatusCode)
            {
                string responseJson = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
                ScanInstanceHealthStatus? response = JsonParser<ScanInstanceHealthStatus>.Deserialize(responseJson);
                if (response is null)
                {
                    // A success status whose body parses to null is still a failure, using the
                    // same generic key as a bad status.
                    Log.Error("Failed to deserialize response from scan instance health");
                    return new GetLoadStatusMdCoreQueryResponse
                    {
                        Result = HandlerResponse.ResultType.Failed,
                        ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                        ResponseMessage = "An error occurred",
                        Exception = new FailedToRetrieveLoadStatusException("Failed to deserialize response from scan instance health")
                    };
                }

                return new GetLoadStatusMdCoreQueryResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ScanInstanceHealthStatus = response
                };
            }
            else
            {
                // The body is read only so it can be logged and put into the exception message.
                string responseMessageContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
                Log.Error($"Failed to get basic load status from scan instance; HTTP code: {responseMessage.StatusCode}; Message: {responseMessageContent}");
                return new GetLoadStatusMdCoreQueryResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                    Exception = new FailedToRetrieveLoadStatusException($"Failed to get basic load status from scan instance; HTTP code: {responseMessage.StatusCode}; Message: {responseMessageContent}")
                };
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not reach Scan instance at the following address " + request.Url);
            return new GetLoadStatusMdCoreQueryResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
                ResponseMessage = "Scan instance is unreachable",
                Exception = ex
            };
        }
    }

    private static RestRequest CreateRestRequest(GetLoadStatusMdCoreQueryRequest request)
    {
        // Flurl's Combine keeps exactly one slash between the base and the path, so a base URL
        // with or without a trailing slash gives the same address.
        var requestUrl = Flurl.Url.Combine(request.Url, "/readyz?verbose=true");
        return new RestRequest(HttpMethod.Get, new Uri(requestUrl));
    }
}
