/*
 * Fetches a Core scan instance's stat/nodes status with its API key and reports every outcome as a
 * response object instead of throwing. Handle builds the GET request, sends it with a 50-second
 * timeout and picks the success or error path by status code. The success path parses the body
 * into ScanInstanceHealthStatus. The error path maps 401 to an invalid-key result and every other
 * status to a generic key-validation failure. Any exception while building, sending or reading
 * becomes an "unreachable" result that carries the exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning;

public sealed class GetDetailedLoadStatusMdCoreQueryHandler(IHttpClientFactory restClientFactory)
    : IRequestHandler<GetDetailedLoadStatusMdCoreQueryRequest, GetDetailedLoadStatusMdCoreQueryResponse>
{
    public async Task<GetDetailedLoadStatusMdCoreQueryResponse> Handle(GetDetailedLoadStatusMdCoreQueryRequest request, CancellationToken cancellationToken)
    {
        // Cancellation before the call throws; inside the try, an OperationCanceledException is
        // caught like any other error and reported as unreachable.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using var restRequest = CreateRestRequest(request);
            var client = restClientFactory.CreateClient(HttpClientName.BasicClient);

            // IHttpClientFactory returns a new HttpClient on each CreateClient call, so this
            // timeout applies to this request only.
            client.Timeout = TimeSpan.FromSeconds(50);
            using var responseMessage = await client.SendAsync(restRequest, cancellationToken);
            // Any 2xx status takes the success path; every other status goes to HandleErrorCase.
            return responseMessage.IsSuccessStatusCode
                ? await HandleSuccessResponse(responseMessage, cancellationToken)
                : await HandleErrorCase(responseMessage, cancellationToken);
        }
        catch (Exception ex)
        {
            // The base URL is logged so the entry names which instance failed; the API key travels
            // in a header and is not part of it.
            var errorMessage = "Could not reach MetaDefender Core instance at the following address " + request.Url;
            Log.Error(ex, errorMessage);
            return new GetDetailedLoadStatusMdCoreQueryResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
                ResponseMessage = "Scan instance is unreachable",
                Exception = ex
            };
        }
    }

    /// <summary>
    /// The body and status code are logged first, then the status decides the result. 401
    /// Unauthorized means the key was rejected, while any other failure status, for example 404 or
    /// 500, becomes a generic key-validation failure.
    /// </summary>
    private static async Task<GetDetailedLoadStatusMdCoreQueryResponse> HandleErrorCase(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
    {
        var resultContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
        Log.Error($"Failed to get detailed load status from scan instance;" +
                  $" HTTP code: {responseMessage.StatusCode}; Message: {resultContent}");

        return responseMessage.StatusCode == HttpStatusCode.Unauthorized
            ? new GetDetailedLoadStatusMdCoreQueryResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY",
                ResponseMessage = "Invalid API Key for the Scan Instance",
                Exception = new FailedToRetrieveLoadStatusException("Invalid API Key for the Scan Instance")
            }
            : new GetDetailedLoadStatusMdCoreQueryResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_FAILED_TO_VALIDATE_API_KEY",
                ResponseMessage = "An error occured when trying to validate the API Key for the Scan Instance",
                Exception = new FailedToRetrieveLoadStatusException("An error occured when trying to validate the API Key for the Scan Instance")
            };
    }

    /// <summary>
    /// A body that parses to null yields a failed result with a generic error key. Otherwise the
    /// parsed status is returned with a Successful result.
    /// </summary>
    private static async Task<GetDetailedLoadStatusMdCoreQueryResponse> HandleSuccessResponse(HttpResponseMessage responseMessage, CancellationToken cancellationToken)
    {
        var content = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
        var loadStatusResponse = JsonParser<ScanInstanceHealthStatus>.Deserialize(content);
        if (loadStatusResponse is null)
        {
            Log.Error("Failed to deserialize response from scan instance health");
            return new GetDetailedLoadStatusMdCoreQueryResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred",
                Exception = new FailedToRetrieveLoadStatusException("Failed to deserialize response from scan instance health")
            };
        }

        return new GetDetailedLoadStatusMdCoreQueryResponse() { Result = HandlerResponse.ResultType.Successful, ScanInstanceHealthStatus = loadStatusResponse };
    }

    /// <summary>
    /// Url.Combine joins segments with one slash, so a base URL with or without a trailing slash
    /// gives base/stat/nodes. The Uri constructor needs an absolute URL; a relative one throws, and
    /// Handle reports that as unreachable.
    /// </summary>
    private static RestRequest CreateRestRequest(GetDetailedLoadStatusMdCoreQueryRequest request)
    {
        var urlLoadStatus = Url.Combine(request.Url, ScanInstanceConstants.StatNodes);
        var restRequest = new RestRequest(HttpMethod.Get, new Uri(urlLoadStatus));
        restRequest.AddHeader(ScanInstanceConstants.ApiKeyHeader, request.ApiKey);
        return restRequest;
    }
}


/// <summary>
/// ScanInstanceHealthStatus is set only on a Successful result. Failed results leave it null and
/// fill ResponseKey, ResponseMessage and Exception instead.
/// </summary>
public sealed class GetDetailedLoadStatusMdCoreQueryResponse : HandlerResponse
{
    public ScanInstanceHealthStatus? ScanInstanceHealthStatus { get; init; }
}

/// <summary>
/// Url is the instance's base address, and ApiKey is sent in the apikey header.
/// </summary>
public sealed class GetDetailedLoadStatusMdCoreQueryRequest : IRequest<GetDetailedLoadStatusMdCoreQueryResponse>
{
    public required string Url { get; init; }
    public required string ApiKey { get; init; }
}
