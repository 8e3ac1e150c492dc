/*
 * Replaces a key's value by id. It confirms the key exists, encrypts the new value, and rejects it
 * if any stored key already has that encrypted value. It then writes an object holding only the
 * id, the new encrypted value and a fresh UTC creation time. The checks run in that order and each
 * returns early. On success the response carries that partial object, not the full stored record,
 * so its other fields are unset.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal class UpdateApiKeyCommandHandler : IRequestHandler<UpdateApiKeyCommandRequest, UpdateApiKeyCommandResponse>
    {
        private readonly IApiKeyProvider _apiKeyProvider;
        private readonly IManagedAesFactory _managedAesFactory;

        public UpdateApiKeyCommandHandler(
            IApiKeyProvider apiKeyProvider,
            IManagedAesFactory managedAesFactory)
        {
            _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        #region Implementation of IRequestHandler<in UpdateApiKeyCommandRequest, UpdateApiKeyCommandResponse>

        /// <summary>
        /// Four outcomes are possible. ApiKey is set only on Success, and the key read first serves
        /// only the existence check.
        /// </summary>
        public async Task<UpdateApiKeyCommandResponse> Handle(UpdateApiKeyCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Attempt getting the api key.
            var apiKey = await _apiKeyProvider.GetById(request.Id, cancellationToken).ConfigureAwait(false);
            // Ensure that the api key exists.
            if (apiKey is null)
                return new UpdateApiKeyCommandResponse()
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                    ResponseMessage = "The API Key could not be found."
                };

            var managedAes = _managedAesFactory.CreateManagedAes();
            // The new value is encrypted the same way as on add, so the duplicate lookup compares
            // stored ciphertext with ciphertext.
            var encryptedValue = managedAes.EncryptUtf8ToBase64(request.Value);

            // Attempt to check if this api key value already exists.
            var condb = await _apiKeyProvider.GetByValue(encryptedValue, cancellationToken).ConfigureAwait(false);
            // The lookup does not exclude the key being updated. Resubmitting a key's current
            // value therefore also returns FailedApiKeyAlreadyExists.
            if (condb is not null)
                return new UpdateApiKeyCommandResponse()
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_EXISTS",
                    ResponseMessage = "The API Key already exists."
                };

            // Setup updated object.
            var updatedApiKey = new ApiKey()
            {
                Id = request.Id,
                Value = encryptedValue,
                CreatedAt = DateTime.UtcNow
            };

            // Attempt updating the api key.
            var result = await _apiKeyProvider.Update(updatedApiKey, cancellationToken).ConfigureAwait(false);
            // make sure the api key was updated.
            if (!result)
                return new UpdateApiKeyCommandResponse()
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedToUpdateApiKey,
                    ResponseKey = "REST_API_MSG_FAILED_TO_ADD_API_KEY",
                    ResponseMessage = "We were unable to update the requested API Key."
                };

            // Return success.
            return new UpdateApiKeyCommandResponse()
            {
                Result = UpdateApiKeyCommandResponse.ResultType.Success,
                ApiKey = updatedApiKey
            };
        }

        #endregion Implementation of IRequestHandler<in UpdateApiKeyCommandRequest, UpdateApiKeyCommandResponse>
    }
}
