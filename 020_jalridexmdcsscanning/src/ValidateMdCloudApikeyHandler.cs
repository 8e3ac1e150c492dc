/*
 * Checks an API key by sending GET {Url}/apikey with the key in an "apikey" header, using a
 * 30-second timeout. A success status gives Success. A 401 gives an invalid-key Failure, and any
 * other status gives a generic validation Failure, with the status and body logged first. An
 * exception thrown inside the try, such as a bad URL, a network error, a timeout or a cancellation
 * during the send, becomes an "unreachable" Failure carrying that exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

public sealed class  ValidateMdCloudApikeyHandler : IRequestHandler<ValidateMdCloudApikeyRequest, ValidateMdCloudApikeyResponse>
{
    private readonly IHttpClientFactory restClientFactory;

    public ValidateMdCloudApikeyHandler(IHttpClientFactory restClientFactory)
    {
        this.restClientFactory = restClientFactory;
    }

    public async Task<ValidateMdCloudApikeyResponse> Handle(ValidateMdCloudApikeyRequest request, CancellationToken cancellationToken)
    {
        // This check sits before the try, so a token that is already cancelled throws, while a
        // cancellation during the send is caught below.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var url = Flurl.Url.Combine(request.Url, "apikey");

            // new Uri throws on a malformed URL, and the catch turns that into the unreachable
            // response too.
            using var restRequest = new RestRequest(HttpMethod.Get, new Uri(url));
            restRequest.AddHeader("apikey", request.ApiKey);

            var restClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
            restClient.Timeout = TimeSpan.FromSeconds(30);

            using var responseMessage = await restClient.SendAsync(restRequest, cancellationToken);

            if (responseMessage.IsSuccessStatusCode)
            {
                return new ValidateMdCloudApikeyResponse { Result = HandlerResponse.ResultType.Success };
            }

            var responseContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
            Serilog.Log.Error($"Failed to validate MetaDefender Cloud apikey. \nHTTP code: {responseMessage.StatusCode} \nMessage: {responseContent}");

            // Only 401 counts as an invalid key; codes such as 403 or 500 get the generic failure
            // key.
            return responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized
                ? new ValidateMdCloudApikeyResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY",
                    ResponseMessage = "Invalid API Key for the Scan Instance",
                    Exception = new FailedToValidateApiKeyException("Invalid API Key for the Scan Instance")
                }
                : new ValidateMdCloudApikeyResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_FAILED_TO_VALIDATE_API_KEY",
                    ResponseMessage = "An error occured when trying to validate the API Key for the Scan Instance",
                    Exception = new FailedToValidateApiKeyException(
                        "An error occured when trying to validate the API Key for the Scan Instance")
                };
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, $"Could not reach MetaDefender Cloud instance at the following address {request.Url}");
            return new ValidateMdCloudApikeyResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
                ResponseMessage = "Scan instance is unreachable",
                Exception = ex
            };
        }
    }
}
