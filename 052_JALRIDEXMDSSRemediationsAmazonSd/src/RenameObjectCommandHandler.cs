/*
 * Renames an object in its storage under a retry policy and returns the rename result. An
 * ObjectRenameException that is still thrown when the policy gives up becomes an Error response
 * instead of an exception.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal class RenameObjectCommandHandler : IRequestHandler<RenameObjectCommandRequest, RenameObjectCommandResponse>
{
    private readonly IObjectOperationsService _objectOperationsService;
    private readonly IRemediationRetryPolicy<ObjectRenameException> _retryPolicy;

    public RenameObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectRenameException> retryPolicy)
    {
        _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
    }
    
    public async Task<RenameObjectCommandResponse> Handle(RenameObjectCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // A new policy is built on each call. The retry context wraps the object message, and
            // each attempt checks the token that Polly supplies before it calls Rename.
            RenameObjectResult renameObjectResult = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
            {
                token.ThrowIfCancellationRequested();
                return await _objectOperationsService.Rename(request.Storage, request.Account, request.ObjectMessage, request.NewObjectName, token).ConfigureAwait(false);
            }, new RemediationRetryContext(request.ObjectMessage), cancellationToken).ConfigureAwait(false);
            
            return new RenameObjectCommandResponse
            {
                RemediationResult = RemediationResult.Success,
                RenameObjectResult = renameObjectResult
            };
        }
        catch (ObjectRenameException e)
        {
            // RenameObjectResult stays null on this path, so callers should read it only on
            // Success.
            return new RenameObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e
            };
        }
    }
}
