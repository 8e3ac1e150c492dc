/*
 * Deletes an object from its current storage under a retry policy. An ObjectDeleteException that
 * is still thrown when the policy gives up becomes an Error response instead of an exception.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal class DeleteObjectCommandHandler : IRequestHandler<DeleteObjectCommandRequest, DeleteObjectCommandResponse>
{
    private readonly IObjectOperationsService _objectOperationsService;
    private readonly IRemediationRetryPolicy<ObjectDeleteException> _retryPolicy;

    public DeleteObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDeleteException> retryPolicy)
    {
        _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
    }
    
    public async Task<DeleteObjectCommandResponse> Handle(DeleteObjectCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            // A new Polly policy is built on each call. The context wraps the object message and
            // is passed to every attempt, and each attempt checks the token that Polly hands in
            // before it calls Delete.
            await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
            {
                token.ThrowIfCancellationRequested();
                await _objectOperationsService.Delete(request.CurrentStorage, request.Account, request.OriginalObjectMessage, token).ConfigureAwait(false);
            }, new RemediationRetryContext(request.OriginalObjectMessage), cancellationToken).ConfigureAwait(false);
        }
        catch (ObjectDeleteException e)
        {
            // Only an ObjectDeleteException that escapes the policy is turned into a response.
            // Cancellation and all other exceptions propagate to the caller.
            return new DeleteObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e
            };
        }
        
        return new DeleteObjectCommandResponse
        {
            RemediationResult = RemediationResult.Success
        };
    }
}
