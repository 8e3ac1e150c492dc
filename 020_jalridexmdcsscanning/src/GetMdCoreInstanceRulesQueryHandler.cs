/*
 * Asks a scan instance for its configured rules and returns their names. Handle points a client at
 * the instance, adds the API key header when one is given, and sends a GET to the rule endpoint
 * through ExecuteGetMdRulesRequest. On success GetMdRules streams the JSON array and collects each
 * non-empty name. A failed status is logged and mapped to a response key, with 403 read as a bad
 * key and 405 as missing admin rights.
 */
using System.Net;
using System.Text.Json;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning;

public sealed class GetMdCoreInstanceRulesQueryHandler : IRequestHandler<GetMdCoreInstanceRulesQueryRequest, GetMdCoreInstanceRulesQueryResponse>
{
    private readonly IHttpClientFactory _httpClientFactory;

    private const string ApiKeyHeader = "apiKey";
    private const string RuleEndpoint = "admin/config/rule";
    private const string RuleNameKey = "name";

    public GetMdCoreInstanceRulesQueryHandler(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<GetMdCoreInstanceRulesQueryResponse> Handle(GetMdCoreInstanceRulesQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using HttpClient httpClient = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        // An invalid or relative URL makes the Uri constructor throw, and nothing here catches it,
        // so it propagates to the caller.
        httpClient.BaseAddress = new Uri(request.ScanInstanceUrl);

        // Without a key no header is sent and the instance decides how to answer.
        if (!string.IsNullOrEmpty(request.ScanInstanceApiKey))
        {
            httpClient.DefaultRequestHeaders.Add(ApiKeyHeader, request.ScanInstanceApiKey);
        }

        HttpResponseMessage mdRulesHttpResponse = await ExecuteGetMdRulesRequest(httpClient, cancellationToken);
        if (!mdRulesHttpResponse.IsSuccessStatusCode)
        {
            string errorResponse = await mdRulesHttpResponse.Content.ReadAsStringAsync(cancellationToken);
            Log.Error("Failed to get MD Core Rules from scan instance URL {baseAddress}, HTTP Response Code: {statusCode}; HTTP Response Message: {errorResponse}", httpClient.BaseAddress, mdRulesHttpResponse.StatusCode, errorResponse);

            // Any status other than 403 or 405 gets the generic error key.
            return mdRulesHttpResponse.StatusCode switch
            {
                HttpStatusCode.Forbidden => new GetMdCoreInstanceRulesQueryResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseMessage = "Invalid API Key for the Scan Instance",
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY"
                },
                HttpStatusCode.MethodNotAllowed => new GetMdCoreInstanceRulesQueryResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseMessage = "Invalid privileges. Please provide admin privileges to the user that owns the apikey",
                    ResponseKey = "REST_API_MSG_MDCORE_USER_MISSING_ADMIN_PRIVILEGES"
                },
                _ => new GetMdCoreInstanceRulesQueryResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseMessage = "An error occurred",
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
                }
            };
        }

        IEnumerable<string> mdRules = await GetMdRules(mdRulesHttpResponse, cancellationToken);
        return new GetMdCoreInstanceRulesQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
            Rules = mdRules
        };
    }

    private static async Task<HttpResponseMessage> ExecuteGetMdRulesRequest(HttpClient httpClient, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // BaseAddress was set in Handle before this call, which the null-forgiving operator relies
        // on.
        Uri requestUrl = httpClient.BaseAddress!.CombineAsUri(RuleEndpoint);
        // ResponseHeadersRead returns once the headers arrive, leaving the body to be streamed by
        // GetMdRules.
        HttpResponseMessage response = await httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        return response;
    }

    private static async Task<IEnumerable<string>> GetMdRules(HttpResponseMessage mdRulesHttpResponse, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await using Stream stream = await mdRulesHttpResponse.Content.ReadAsStreamAsync(cancellationToken);
        using var jsonDocument = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        var rulesArray = new List<string>();

        JsonElement root = jsonDocument.RootElement;
        // EnumerateArray throws if the root is not a JSON array, and nothing here catches it.
        foreach (JsonElement ruleDefinition in root.EnumerateArray())
        {
            // Entries without a name, or with a null or empty one, are skipped: objects named "a",
            // named "" and unnamed yield just "a". GetString throws if name is present but is
            // neither a string nor null.
            if (ruleDefinition.TryGetProperty(RuleNameKey, out JsonElement ruleNameProperty) && !string.IsNullOrEmpty(ruleNameProperty.GetString()))
            {
                rulesArray.Add(ruleNameProperty.GetString()!);
            }
        }

        return rulesArray;
    }
}
