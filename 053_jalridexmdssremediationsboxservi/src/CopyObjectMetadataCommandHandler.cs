/*
 * Handles a MediatR request that copies metadata from a source object to a destination object by
 * calling the Box object operations service inside a retry policy for ObjectCopyMetadataException.
 * The retry context is built from the destination object message. If a copy exception is still
 * thrown after the retries, it becomes a Failed response that carries it. Any other exception,
 * including cancellation, propagates, and normal completion yields Success.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.box.service
{
    internal class CopyObjectMetadataCommandHandler : IRequestHandler<CopyObjectMetadataCommandRequest, CopyObjectMetadataCommandResponse>
    {
        private readonly IBoxObjectOperationsService _boxObjectOperationsService;
        private readonly IRemediationRetryPolicy<ObjectCopyMetadataException> _retryPolicy;

        public CopyObjectMetadataCommandHandler(IBoxObjectOperationsService boxObjectOperationsService, IRemediationRetryPolicy<ObjectCopyMetadataException> retryPolicy)
        {
            _boxObjectOperationsService = boxObjectOperationsService ?? throw new ArgumentNullException(nameof(boxObjectOperationsService));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        }

        public async Task<CopyObjectMetadataCommandResponse> Handle(CopyObjectMetadataCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A new policy is created on every call. The lambda checks its own token before
                // each attempt, so cancellation stops any further retries.
                await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
                {
                    token.ThrowIfCancellationRequested();

                    await _boxObjectOperationsService.CopyMetadata(request.SourceStorage, request.DestinationStorage,
                        request.SourceObjectMessage, request.DestinationObjectMessage, token).ConfigureAwait(false);

                }, new RemediationRetryContext(request.DestinationObjectMessage), cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectCopyMetadataException ex)
            {
                return new CopyObjectMetadataCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = ex
                };
            }

            return new CopyObjectMetadataCommandResponse
            {
                RemediationResult = RemediationResult.Success
            };
        }
    }
}
