/*
 * Finds one stored API key using one of four query modes chosen by the request. The id and user-id
 * modes query the repository directly. Both value modes load every key and decrypt each stored
 * Value with one AES helper from the factory, returning the first match. A blank input or an
 * unrecognised mode gives a generic Error, and a lookup with no hit gives NotFound with a message
 * key.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class GetSingleApiKeyQueryHandler : IRequestHandler<GetSingleApiKeyQueryRequest, GetSingleApiKeyQueryResponse>
{
    private IApiKeyRepository _apiKeyRepository;
    private IManagedAesFactory _managedAesFactory;

    public GetSingleApiKeyQueryHandler(IApiKeyRepository apiKeyRepository, IManagedAesFactory managedAesFactory)
    {
        _apiKeyRepository = apiKeyRepository;
        _managedAesFactory = managedAesFactory;
    }

    public async Task<GetSingleApiKeyQueryResponse> Handle(GetSingleApiKeyQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Blank input is rejected before any repository call, whichever mode was requested.
        if (IsQueryValueInvalid(request.Input))
        {
            Log.Error("Failed to get API key. Received invalid query value.");
            return GetErrorResponse();
        }

        // An enum value outside the four handled modes falls through to the generic error.
        return request.QueryToCall switch
        {
            ApiKeyQueryType.QueryById => await GetById(request.Input, cancellationToken),
            ApiKeyQueryType.QueryByValue => await GetByValue(request.Input, cancellationToken),
            ApiKeyQueryType.QueryByUserId => await GetByUserId(request.Input, cancellationToken),
            ApiKeyQueryType.QueryByDecryptedValue => await GetByDecryptedValue(request.Input, cancellationToken),
            _ => GetErrorResponse()
        };
    }

    private async Task<GetSingleApiKeyQueryResponse> GetById(string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var apiKey = await _apiKeyRepository.GetById(id, cancellationToken);

        // A found key becomes a response with only ApiKey set, so Result keeps its HandlerResponse
        // default.
        return apiKey == null
            ? new GetSingleApiKeyQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                ResponseMessage = "The API Key could not be found."
            }
            : new GetSingleApiKeyQueryResponse
            {
                ApiKey = apiKey.ToDto()
            };
    }

    /// <summary>
    /// The input here is itself encrypted and base64-encoded; both it and every stored value are
    /// decrypted, so the comparison is between plaintexts.
    /// </summary>
    private async Task<GetSingleApiKeyQueryResponse> GetByValue(string value, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var apiKeys = await _apiKeyRepository.GetAll(cancellationToken);
        // One AES instance is reused for the input and for every stored key in the loop.
        var manAes = _managedAesFactory.CreateManagedAes();
        var decryptedValueToCompare = manAes.DecryptUtf8FromBase64(value);

        foreach (var key in apiKeys)
        {
            var decryptedKey = manAes.DecryptUtf8FromBase64(key.Value);
            // Ordinal string equality on the decrypted text; the first matching key in repository
            // order is returned and the rest are not decrypted.
            if (decryptedKey == decryptedValueToCompare)
            {
                return new GetSingleApiKeyQueryResponse
                {
                    ApiKey = key.ToDto()
                };
            }
        }

        return new GetSingleApiKeyQueryResponse
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
            ResponseMessage = "The API Key could not be found."
        };
    }

    /// <summary>
    /// Unlike GetByValue, the input is already plaintext, so only the stored values are decrypted
    /// before comparing.
    /// </summary>
    private async Task<GetSingleApiKeyQueryResponse> GetByDecryptedValue(string value, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var apiKeys = await _apiKeyRepository.GetAll(cancellationToken);
        var manAes = _managedAesFactory.CreateManagedAes();

        foreach (var key in apiKeys)
        {
            var decryptedKey = manAes.DecryptUtf8FromBase64(key.Value);
            if (decryptedKey == value)
            {
                return new GetSingleApiKeyQueryResponse
                {
                    ApiKey = key.ToDto()
                };
            }
        }

        return new GetSingleApiKeyQueryResponse
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
            ResponseMessage = "The API Key could not be found."
        };
    }

    /// <summary>
    /// A user may own several keys; only the first in the order the repository returns is used.
    /// </summary>
    private async Task<GetSingleApiKeyQueryResponse> GetByUserId(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var apiKeys = await _apiKeyRepository.GetByUserId(userId, cancellationToken);

        // A null or empty result set both map to NotFound.
        return apiKeys != null && apiKeys.Any()
            ? new GetSingleApiKeyQueryResponse
            {
                ApiKey = apiKeys.First().ToDto()
            }
            : new GetSingleApiKeyQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                ResponseMessage = "The API Key could not be found."
            };
    }

    private static bool IsQueryValueInvalid(string input)
    {
        return string.IsNullOrWhiteSpace(input);
    }

    /// <summary>
    /// Shared response for blank input and unknown query modes, distinct from the NotFound
    /// responses.
    /// </summary>
    private static GetSingleApiKeyQueryResponse GetErrorResponse()
    {
        return new GetSingleApiKeyQueryResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
