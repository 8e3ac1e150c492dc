/*
 * Handles the MediatR delete request by calling the object operations service under a retry policy
 * and turning the outcome into a DeleteObjectCommandResponse. A retry context built from the
 * original object message is handed to the policy for each run.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal class DeleteObjectCommandHandler : IRequestHandler<DeleteObjectCommandRequest, DeleteObjectCommandResponse>
    {
        private readonly IObjectOperationsService _objectOperationsService;
        private readonly IRemediationRetryPolicy<ObjectDeleteException> _retryPolicy;

        public DeleteObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDeleteException> retryPolicy)
        {
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        }

        /// <summary>
        /// Deletes under the ObjectDeleteException retry policy. Only that exception, thrown once
        /// retries are exhausted, becomes Failure; others propagate.
        /// </summary>
        public async Task<DeleteObjectCommandResponse> Handle(DeleteObjectCommandRequest request, CancellationToken cancellationToken)
        {
            // A token that is already cancelled throws OperationCanceledException before the
            // policy is created, and that exception is not turned into Failure.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A new policy is created for every request, so no retry state is shared between
                // requests.
                await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
                {
                    // Checking the token at the start of every attempt stops the retries promptly
                    // once the token is cancelled.
                    token.ThrowIfCancellationRequested();

                    // Account comes from an init property that is never checked, so it may be null
                    // here.
                    await _objectOperationsService.Delete(request.CurrentStorage, request.Account, request.OriginalObjectMessage,
                        token).ConfigureAwait(false);

                }, new RemediationRetryContext(request.OriginalObjectMessage), cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDeleteException ex)
            {
                return new DeleteObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = ex
                };
            }

            // Success is returned only when the delete completed without throwing, possibly after
            // retries.
            return new DeleteObjectCommandResponse
            {
                RemediationResult = RemediationResult.Success
            };
        }
    }
}
