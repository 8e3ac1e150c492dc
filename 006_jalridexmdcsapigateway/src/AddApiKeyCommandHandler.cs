/*
 * Adds a user-owned API key. It confirms the user exists, encrypts the submitted value, rejects it
 * if a stored key already has that encrypted value, then stores a new key. The outcome is reported
 * through a result type. Each check returns early, so an unknown user gives FailedUserNotFound
 * even when the value is also a duplicate. The response carries the new key only on success, and
 * that key holds the encrypted value, not the plain text.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal class AddApiKeyCommandHandler : IRequestHandler<AddApiKeyCommandRequest, AddApiKeyCommandResponse>
    {
        private readonly IApiKeyProvider _apiKeyProvider;
        private readonly IUserQueryFactory _userQueryFactory;
        private readonly IManagedAesFactory _managedAesFactory;

        public AddApiKeyCommandHandler(
            IApiKeyProvider apiKeyProvider,
            IUserQueryFactory userQueryFactory,
            IManagedAesFactory managedAesFactory)
        {
            _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
            _userQueryFactory = userQueryFactory ?? throw new ArgumentNullException(nameof(userQueryFactory));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        #region Implementation of IRequestHandler<in AddApiKeyCommandRequest, AddApiKeyCommandResponse>

        /// <summary>
        /// Returns one of four result types. Each failure sets a response key and message for the
        /// caller, while success sets the result and the new key only. The returned key is the
        /// local object built here, not a record read back from the provider.
        /// </summary>
        public async Task<AddApiKeyCommandResponse> Handle(AddApiKeyCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Attempt getting the user.
            var user = await _userQueryFactory.CreateGetUserQuery()
                .GetUserById(request.UserId, cancellationToken).ConfigureAwait(false);
            // Make sure a user exists.
            if (user is null)
                return new AddApiKeyCommandResponse()
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedUserNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "The user could not be found."
                };

            // Attempt getting the api key.
            var managedAes = _managedAesFactory.CreateManagedAes();
            // The duplicate lookup compares encrypted strings. It therefore relies on the same
            // plain value always encrypting to the same Base64 string; otherwise a repeated value
            // would never be found.
            var encryptedValue = managedAes.EncryptUtf8ToBase64(request.Value);
            var apiKeyResult = await _apiKeyProvider.GetByValue(encryptedValue, cancellationToken).ConfigureAwait(false);
            // Make sure the api key does not already exist.
            if (apiKeyResult is not null)
                return new AddApiKeyCommandResponse()
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_EXISTS",
                    ResponseMessage = "The API Key already exists."
                };

            // Every key added here is global in scope and of the user type, and it is linked to
            // its owner through the details record. The stored Value is the encrypted string, and
            // CreatedAt is taken in UTC.
            var newApiKey = new ApiKey()
            {
                Value = encryptedValue,
                CreatedAt = DateTime.UtcNow,
                Scope = ApiKeyScope.Global,
                Type = ApiKeyType.User,
                Details = new ApiKeyUserDetails()
                {
                    UserId = request.UserId
                }
            };
            
            // Attempt adding the api key.
            var addedApiKey = await _apiKeyProvider.Add(newApiKey, cancellationToken).ConfigureAwait(false);
            // Make sure the api key has been added.
            if (!addedApiKey)
                return new AddApiKeyCommandResponse()
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedToAddApiKey,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
                    ResponseMessage = "We were unable to add the requested API Key."
                };

            // Return success.
            return new AddApiKeyCommandResponse()
            {
                Result = AddApiKeyCommandResponse.ResultType.Success,
                ApiKey = newApiKey
            };
        }

        #endregion Implementation of IRequestHandler<in AddApiKeyCommandRequest, AddApiKeyCommandResponse>
    }
}
