/*
 * Deletes a key by id in two provider calls. It first reads the key, and a missing id returns
 * FailedApiKeyNotFound. It then deletes by the same id, and a false return gives
 * FailedToDeleteApiKey. The record read in the first step is what the response carries on success
 * and on a failed delete.
 */
using MediatR;
using jalridex.mdcs.data.layer;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal class DeleteApiKeyCommandHandler : IRequestHandler<DeleteApiKeyCommandRequest, DeleteApiKeyCommandResponse>
    {
        private readonly IApiKeyProvider _apiKeyProvider;

        public DeleteApiKeyCommandHandler(
            IApiKeyProvider apiKeyProvider)
        {
            _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
        }

        #region Implementation of IRequestHandler<in DeleteApiKeyCommandRequest, DeleteApiKeyCommandResponse>

        /// <summary>
        /// Three outcomes are possible. Only the not-found case leaves ApiKey null, because the key
        /// was never read. The delete step uses the request id, not the id of the record that was
        /// read.
        /// </summary>
        public async Task<DeleteApiKeyCommandResponse> Handle(DeleteApiKeyCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Attempt getting the api key.
            var apiKey = await _apiKeyProvider.GetById(request.Id, cancellationToken).ConfigureAwait(false);
            // Ensure that the api key exists.
            if (apiKey is null)
                return new DeleteApiKeyCommandResponse()
                {
                    Result = DeleteApiKeyCommandResponse.ResultType.FailedApiKeyNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                    ResponseMessage = "The API Key could not be found."
                };
            
            // Attempt deleting the api key.
            var result = await _apiKeyProvider.DeleteById(request.Id, cancellationToken).ConfigureAwait(false);
            // make sure the api key was deleted.
            if (!result)
                return new DeleteApiKeyCommandResponse()
                {
                    Result = DeleteApiKeyCommandResponse.ResultType.FailedToDeleteApiKey,
                    ResponseKey = "REST_API_MSG_FAILED_TO_UPDATE_API_KEY",
                    ResponseMessage = "We were unable to delete the requested API Key.",
                    ApiKey = apiKey
                };

            // Return success.
            return new DeleteApiKeyCommandResponse()
            {
                Result = DeleteApiKeyCommandResponse.ResultType.Success,
                ApiKey = apiKey
            };
        }

        #endregion Implementation of IRequestHandler<in DeleteApiKeyCommandRequest, DeleteApiKeyCommandResponse>
    }
}
