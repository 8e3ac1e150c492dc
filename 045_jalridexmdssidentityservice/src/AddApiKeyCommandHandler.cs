/*
 * Adds an API key through the repository and, on success, reads it back by its value so the
 * response carries the stored record. Every failure maps to the same generic error response.
 */
namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles the addition of a new API key.
/// </summary>
internal sealed class AddApiKeyCommandHandler(IApiKeyRepository apiKeyRepository) : IRequestHandler<AddApiKeyCommandRequest, AddApiKeyCommandResponse>
{
    private readonly IApiKeyRepository _apiKeyRepository = apiKeyRepository;

    public async Task<AddApiKeyCommandResponse> Handle(AddApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        // Add reports success only as a bool, so the stored record has to be fetched separately
        // below.
        var didAdd = await _apiKeyRepository.Add(request.ApiKey.ToEntity(), cancellationToken);

        if (didAdd)
        {
            var apiKey = await _apiKeyRepository.GetByValue(request.ApiKey.Value, cancellationToken);

            // Add succeeded but the read-back found nothing; this path returns the error without
            // logging.
            if (apiKey is null)
            {
                return CreateErrorResponse();
            }

            return new AddApiKeyCommandResponse()
            {
                Result = HandlerResponse.ResultType.Success,
                AddedApiKey = apiKey.ToDto()
            };
        }

        Serilog.Log.Error("Failed to add API key.");
        
        return CreateErrorResponse();
    }

    private static AddApiKeyCommandResponse CreateErrorResponse()
    {
        return new AddApiKeyCommandResponse()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
