/*
 * Creates a new random key value and returns it in plain text without storing it. The handler does
 * no I/O, so it runs synchronously and wraps each response in an already completed task.
 */
using MediatR;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public class GenerateApiKeyCommandHandler: IRequestHandler<GenerateApiKeyCommandRequest, GenerateApiKeyCommandResponse>
    {
        #region Implementation of IRequestHandler<in GenerateApiKeyCommandRequest, GenerateApiKeyCommandResponse>

        /// <summary>
        /// A null, empty or whitespace token is reported as FailedGenerateApiKey. Otherwise the
        /// token itself becomes Value, and no response key or message is set.
        /// </summary>
        public Task<GenerateApiKeyCommandResponse> Handle(GenerateApiKeyCommandRequest request, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked once, before generation, since no later step awaits
            // anything.
            cancellationToken.ThrowIfCancellationRequested();

            // Attempt getting API Key.
            var apiKey = common.SecureToken.GenerateSecureToken(36);
            // check if its not useless
            if (string.IsNullOrWhiteSpace(apiKey))
                return Task.FromResult(new GenerateApiKeyCommandResponse()
                {
                    Result = GenerateApiKeyCommandResponse.ResultType.FailedGenerateApiKey,
                    ResponseKey = "REST_API_MSG_FAILED_GENERATE_API_KEY",
                    ResponseMessage = "An error has occurred while trying to generate an API Key."
                });

            // Return success.
            return Task.FromResult(new GenerateApiKeyCommandResponse()
            {
                Result = GenerateApiKeyCommandResponse.ResultType.Success,
                Value = apiKey
            });
        }

        #endregion Implementation of IRequestHandler<in GenerateApiKeyCommandRequest, GenerateApiKeyCommandResponse>
    }
}
