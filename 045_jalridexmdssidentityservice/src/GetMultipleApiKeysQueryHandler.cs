/*
 * Returns the API keys that match a query, and lookup by user id is the only query type it
 * supports. The input is checked before the type, and either failure returns a logged generic
 * error.
 */
namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles the retrieval of a multiple API keys based on a given query.
/// </summary>
internal sealed class GetMultipleApiKeysQueryHandler(IApiKeyRepository apiKeyRepository) : IRequestHandler<GetMultipleApiKeysQueryRequest, GetMultipleApiKeysQueryResponse>
{
    private readonly IApiKeyRepository _apiKeyRepository = apiKeyRepository;

    public async Task<GetMultipleApiKeysQueryResponse> Handle(GetMultipleApiKeysQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Null, empty or whitespace-only input is rejected first, so such a request is reported as
        // an invalid value even if its query type is also unsupported.
        if (IsQueryValueInvalid(request.Input))
        {
            Serilog.Log.Error("Failed to get API keys. Received invalid query value.");

            return GetErrorResponse();
        }

        // Every query type other than QueryByUserId is refused here.
        if (request.QueryToCall != ApiKeyQueryType.QueryByUserId)
        {
            Serilog.Log.Error("Failed to get API keys. Received invalid query type.");

            return GetErrorResponse();
        }

        // Result is left at the HandlerResponse default. On the error paths ApiKeys stays null, so
        // callers should check Result before reading it.
        return new GetMultipleApiKeysQueryResponse()
        {
            ApiKeys = await GetByUserId(request.Input, cancellationToken)
        };
    }

    private async Task<IEnumerable<ApiKeyDto>> GetByUserId(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var apiKeys = await _apiKeyRepository.GetByUserId(userId, cancellationToken);

        return apiKeys.ToDtos();
    }

    private static bool IsQueryValueInvalid(string input)
    {
        return string.IsNullOrWhiteSpace(input);
    }

    private static GetMultipleApiKeysQueryResponse GetErrorResponse()
    {
        return new GetMultipleApiKeysQueryResponse()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
