/*
 * Updates an API key's value after checking that the key exists and that no stored key decrypts to
 * the same plain text as the new value. Values are handled as encrypted Base64 strings. One
 * managed AES instance decrypts the request value and every stored value for the comparison, and
 * the request value is written as received.
 */
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles the update of an API key.
/// </summary>
internal sealed class UpdateApiKeyCommandHandler(IApiKeyRepository apiKeyRepository, IManagedAesFactory managedAesFactory) : IRequestHandler<UpdateApiKeyCommandRequest, UpdateApiKeyCommandResponse>
{
    private readonly IApiKeyRepository _apiKeyRepository = apiKeyRepository;
    private readonly IManagedAesFactory _managedAesFactory = managedAesFactory;

    public async Task<UpdateApiKeyCommandResponse> Handle(UpdateApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var existingApiKey = await _apiKeyRepository.GetById(request.Id, cancellationToken);

        if (existingApiKey is null)
        {
            return new UpdateApiKeyCommandResponse()
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                ResponseMessage = "The API Key could not be found."
            };
        }

        // A null Value means there is nothing to change, so the current key is returned with
        // Result left at its default.
        if (request.ApiKey.Value is null)
        {
            return new UpdateApiKeyCommandResponse()
            {
                UpdatedApiKey = existingApiKey.ToDto()
            };
        }

        // Every stored key is loaded and decrypted, so the cost of the duplicate check grows with
        // the total number of keys.
        var allApiKeys = await _apiKeyRepository.GetAll(cancellationToken);

        var managedAes = _managedAesFactory.CreateManagedAes();

        var potentialApiKeyValue = managedAes.DecryptUtf8FromBase64(request.ApiKey.Value);

        foreach (var apiKey in allApiKeys)
        {
            var decryptedApiKeyValue = managedAes.DecryptUtf8FromBase64(apiKey.Value);

            // Plain-text values are compared, so the key being updated also matches itself:
            // resubmitting its current value returns the already-exists error.
            if (decryptedApiKeyValue == potentialApiKeyValue)
            {
                return new UpdateApiKeyCommandResponse()
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_EXISTS",
                    ResponseMessage = "The API Key already exists."
                };
            }
        }

        var didUpdate = await _apiKeyRepository.Update(request.Id, ApiKeyUpdateDefinitions.Value(request.ApiKey.Value), cancellationToken);

        if (!didUpdate)
        {
            return new UpdateApiKeyCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_TO_ADD_API_KEY",
                ResponseMessage = "We were unable to update the requested API Key."
            };
        }

        // The key is read again so the response shows the stored state after the update.
        return new UpdateApiKeyCommandResponse()
        {
            UpdatedApiKey = (await _apiKeyRepository.GetById(request.Id, cancellationToken)).ToDto()
        };
    }
}
