/*
 * Defines the MediatR request, response and handler that delete one object from the storage
 * currently holding it, retrying through the delete retry policy. RemediationActionsService sends
 * this request for the Delete action and maps the response into the completed event.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// CurrentStorage is the storage that holds the object now.
    /// </summary>
    internal sealed class DeleteObjectCommandRequest(StorageMessage currentStorage, ObjectMessage originalObjectMessage) : IRequest<DeleteObjectCommandResponse>
    {
        public StorageMessage CurrentStorage { get; } = currentStorage ?? throw new ArgumentNullException(nameof(currentStorage));
        public ObjectMessage OriginalObjectMessage { get; } = originalObjectMessage ?? throw new ArgumentNullException(nameof(originalObjectMessage));
        /// <summary>
        /// Unlike the constructor values, this is not checked for null; it is set through an
        /// initializer.
        /// </summary>
        public AccountMessage Account { get; init; }
    }

    internal sealed class DeleteObjectCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }
        public Exception? Exception { get; init; }
    }

    /// <summary>
    /// Deletes under the ObjectDeleteException retry policy; only that exception, once retries are exhausted, becomes
    /// Failed, others propagate.
    /// </summary>
    internal sealed class DeleteObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDeleteException> retryPolicy)
        : IRequestHandler<DeleteObjectCommandRequest, DeleteObjectCommandResponse>
    {
        public async Task<DeleteObjectCommandResponse> Handle(DeleteObjectCommandRequest request, CancellationToken cancellationToken)
        {
            // A token that is already cancelled stops the handler before any delete attempt.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The Polly context argument is ignored. The token Polly passes is used, so both
                // the retry waits and the delete observe cancellation; the retry context carries
                // the object message.
                await retryPolicy.CreateRetryPolicy().ExecuteAsync((_, token) =>
                        objectOperationsService.Delete(request.CurrentStorage, request.Account, request.OriginalObjectMessage, token),
                    new RemediationRetryContext(request.OriginalObjectMessage), cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDeleteException ex)
            {
                // Reached only after the policy gives up. Cancellation and any other exception
                // leave the handler.
                return new DeleteObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = ex };
            }

            return new DeleteObjectCommandResponse { RemediationResult = RemediationResult.Success };
        }
    }
}
