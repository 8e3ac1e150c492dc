/*
 * Renames an object through the object operations service under a retry policy for
 * ObjectRenameException, with its context built from the object message. It passes the storage,
 * the account and the new name. The result of the successful attempt is returned in a Success
 * response. A rename exception still thrown after the retries becomes a Failed response that
 * carries it, and other exceptions propagate.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.box.service
{
    internal class RenameObjectCommandHandler : IRequestHandler<RenameObjectCommandRequest, RenameObjectCommandResponse>
    {
        private readonly IObjectOperationsService _objectOperationsService;
        private readonly IRemediationRetryPolicy<ObjectRenameException> _retryPolicy;

        public RenameObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectRenameException> retryPolicy)
        {
            _objectOperationsService =
                objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        }

        public async Task<RenameObjectCommandResponse> Handle(RenameObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Each retry repeats the whole Rename call with the same new name. The per-attempt
                // token is checked first, so cancellation ends the retries.
                RenameObjectResult result = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
                {
                    token.ThrowIfCancellationRequested();

                    return await _objectOperationsService
                        .Rename(request.Storage, request.Account, request.ObjectMessage, request.NewObjectName, token).ConfigureAwait(false);

                }, new RemediationRetryContext(request.ObjectMessage), cancellationToken).ConfigureAwait(false);
            
                return new RenameObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                    RenameObjectResult = result,
                };
            }
            catch (ObjectRenameException ex)
            {
                return new RenameObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = ex
                };
            }
        }
    }
}
