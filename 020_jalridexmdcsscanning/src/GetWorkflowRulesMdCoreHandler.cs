/*
 * Fetches the list of workflow rules from a scan instance with one GET to its file/rules endpoint.
 * Handle builds the request through CreateRestRequest and sends it with a shortened timeout. It
 * then hands the response to HandleSuccessResponse or HandleErrorCase, depending on the status
 * code. Any exception inside the try, including timeouts, cancellation during the send and an
 * invalid URL, becomes an unreachable-instance failure rather than escaping.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning
{
  public sealed class GetWorkflowRulesMdCoreHandler : IRequestHandler<GetWorkflowRulesMdCoreRequest,
    GetWorkflowRulesMdCoreResponse>
  {
    private readonly IHttpClientFactory _restClientFactory;
    /// <summary>
    /// Overrides the client's timeout for this call; when it elapses the send throws and Handle
    /// reports the instance as unreachable.
    /// </summary>
    private const int TimeoutInSeconds = 50; // default timeout for HttpClient is 100 seconds

    public GetWorkflowRulesMdCoreHandler(IHttpClientFactory restClientFactory)
    {
      _restClientFactory = restClientFactory;
    }

    public async Task<GetWorkflowRulesMdCoreResponse> Handle(GetWorkflowRulesMdCoreRequest request,
      CancellationToken cancellationToken)
    {
      // Only cancellation detected here escapes as an exception; later cancellation is caught
      // below and reported as unreachable.
      cancellationToken.ThrowIfCancellationRequested();
      try
      {
        // The request is disposed when Handle returns; its URL is built before a client is
        // obtained, so a malformed URL fails here and is caught below.
        using var restRequest = CreateRestRequest(request);
        var httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
        httpClient.Timeout = TimeSpan.FromSeconds(TimeoutInSeconds);

        using var responseMessage = await httpClient.SendAsync(restRequest, cancellationToken);
        if (responseMessage.IsSuccessStatusCode)
        {
          return await HandleSuccessResponse(responseMessage, cancellationToken);
        }

        return await HandleErrorCase(responseMessage, cancellationToken);
      }
      catch (Exception e)
      {
        // The exception is attached to the response as well as logged, so callers get both the key
        // and the cause.
        Log.Error(e, "Could not reach MetaDefender Core instance at the following address {Url}", request.Url);
        return new GetWorkflowRulesMdCoreResponse
        {
          Result = HandlerResponse.ResultType.Failure,
          ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
          ResponseMessage = "Scan instance is unreachable",
          Exception = e
        };
      }
    }

    /// <summary>
    /// Logs the status and body, then singles out only 401 as an invalid key; every other
    /// unsuccessful status, such as 403 or 500, maps to the generic key-validation failure.
    /// </summary>
    private static async Task<GetWorkflowRulesMdCoreResponse> HandleErrorCase(HttpResponseMessage responseMessage,
      CancellationToken cancellationToken)
    {
      string errorMessage = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
      Log.Error(
        "Failed to get workflow rules from scan instance; HTTP code: {StatusCode}; Message: {ErrorMessage}",
        responseMessage.StatusCode, errorMessage);

      return responseMessage.StatusCode == HttpStatusCode.Unauthorized
        ? new GetWorkflowRulesMdCoreResponse
        {
          Result = HandlerResponse.ResultType.Failure,
          ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY",
          ResponseMessage = "Invalid API Key for the Scan Instance",
          Exception = new FailedToGetWorkflowRulesException("Invalid API Key for the Scan Instance")
        }
        : new GetWorkflowRulesMdCoreResponse
        {
          Result = HandlerResponse.ResultType.Failure,
          ResponseKey = "REST_API_MSG_SCAN_INSTANCE_FAILED_TO_VALIDATE_API_KEY",
          ResponseMessage = "An error occured when trying to validate the API Key for the Scan Instance",
          Exception = new FailedToGetWorkflowRulesException(
            "An error occurred when trying to validate the API Key for the Scan Instance")
        };
    }

    private static async Task<GetWorkflowRulesMdCoreResponse> HandleSuccessResponse(
      HttpResponseMessage responseMessage,
      CancellationToken cancellationToken)
    {
      var jsonResponse = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
      // Only a null result from JsonParser counts as failure here; any non-null list is returned
      // as Success.
      var workflowRules = JsonParser<List<CoreWorkflowRule>>.Deserialize(jsonResponse);
      if (workflowRules == null)
      {
        Log.Error(
          "Failed to deserialize workflow rules from scan instance");
        return new GetWorkflowRulesMdCoreResponse
        {
          Result = HandlerResponse.ResultType.Failure,
          ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
          ResponseMessage = "An error occurred",
          Exception = new FailedToGetWorkflowRulesException(
            "Failed to deserialize workflow rules from scan instance")
        };
      }


      return new GetWorkflowRulesMdCoreResponse
      {
        Result = HandlerResponse.ResultType.Success,
        WorkflowRules = workflowRules
      };
    }

    private static RestRequest CreateRestRequest(GetWorkflowRulesMdCoreRequest request)
    {
      var endpoint = Flurl.Url.Combine(request.Url, "file/rules");

      var restRequest = new RestRequest(HttpMethod.Get, new Uri(endpoint));

      // A blank key sends no key header at all, so the request goes out unauthenticated; a 401
      // reply is then reported as an invalid key.
      if (!string.IsNullOrWhiteSpace(request.ApiKey))
      {
        restRequest.AddHeader("apikey", request.ApiKey);
      }

      restRequest.AddHeader("user_agent", "mdss");

      return restRequest;
    }
  }
}
