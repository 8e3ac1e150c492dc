/*
 * Deletes an API key by its id and turns the repository's bool result into either a success
 * response or a logged, generic error response.
 */
namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles the deletion of an API key.
/// </summary>
internal sealed class DeleteApiKeyCommandHandler(IApiKeyRepository apiKeyRepository) : IRequestHandler<DeleteApiKeyCommandRequest, DeleteApiKeyCommandResponse>
{
    private readonly IApiKeyRepository _apiKeyRepository = apiKeyRepository;

    public async Task<DeleteApiKeyCommandResponse> Handle(DeleteApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        // Stops before touching the repository if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var wasDeleted = await _apiKeyRepository.Delete(request.ApiKeyId, cancellationToken);

        if (wasDeleted)
        {
            return new DeleteApiKeyCommandResponse()
            {
                Result = HandlerResponse.ResultType.Success
            };
        }

        // Any false result from Delete lands here, and the response doesn't say why nothing was
        // deleted.
        Serilog.Log.Error("Failed to delete API key.");

        return new DeleteApiKeyCommandResponse()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
