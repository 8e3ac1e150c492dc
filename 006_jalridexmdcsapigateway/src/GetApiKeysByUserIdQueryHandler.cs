/*
 * Lists a user's keys with their values decrypted. It confirms the user exists, loads the user's
 * stored keys, decrypts each value in place and converts the keys to DTOs. An unknown user returns
 * FailedUserNotFound with ApiKeys left null. A user with no keys gets Success and an empty
 * sequence.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal class GetApiKeysByUserIdQueryHandler : IRequestHandler<GetApiKeysByUserIdQueryRequest, GetApiKeysByUserIdQueryResponse>
    {
        private readonly IApiKeyProvider _apiKeyProvider;
        private readonly IUserQueryFactory _userQueryFactory;
        private readonly IManagedAesFactory _managedAesFactory;

        public GetApiKeysByUserIdQueryHandler(
            IApiKeyProvider apiKeyProvider,
            IUserQueryFactory userQueryFactory,
            IManagedAesFactory managedAesFactory)
        {
            _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
            _userQueryFactory = userQueryFactory ?? throw new ArgumentNullException(nameof(userQueryFactory));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        #region Implementation of IRequestHandler<in GetApiKeysByUserIdQueryRequest, GetApiKeysByUserIdQueryResponse>
        /// <summary>
        /// Two outcomes are possible. Only success sets ApiKeys, and only the user-not-found
        /// failure sets a response key and message.
        /// </summary>
        public async Task<GetApiKeysByUserIdQueryResponse> Handle(GetApiKeysByUserIdQueryRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var user = await _userQueryFactory.CreateGetUserQuery()
                .GetUserById(request.UserId, cancellationToken).ConfigureAwait(false);
            if (user is null)
                return new GetApiKeysByUserIdQueryResponse()
                {
                    Result = GetApiKeysByUserIdQueryResponse.ResultType.FailedUserNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "The user could not be found."
                };

            // ToList materializes the provider's sequence. That way ForEach can replace each Value
            // in place, and the later Select runs over the objects that are already decrypted.
            var apiKeysData = (await _apiKeyProvider.GetByUserId(request.UserId, cancellationToken).ConfigureAwait(false)).ToList();
            var managedAes = _managedAesFactory.CreateManagedAes();
            // One AES instance decrypts every stored value. The loaded objects are changed
            // directly, so the DTOs are built from plain values.
            apiKeysData.ForEach(o => o.Value = managedAes.DecryptUtf8FromBase64(o.Value));

            // Return success.
            return new GetApiKeysByUserIdQueryResponse()
            {
                Result = GetApiKeysByUserIdQueryResponse.ResultType.Success,
                ApiKeys = apiKeysData.Select(ApiKeyConverter.ConvertToDto)
            };
        }
        #endregion
    }
}
