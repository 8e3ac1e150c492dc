/*
 * Opens a read stream for an object under a retry policy and returns it in a response that owns
 * the stream. An ObjectDownloadException that is still thrown when the policy gives up becomes an
 * Error response.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal class DownloadObjectCommandHandler : IRequestHandler<DownloadObjectCommandRequest, DownloadObjectCommandResponse>
{
    private readonly IObjectOperationsService _objectOperationsService;
    private readonly IRemediationRetryPolicy<ObjectDownloadException> _retryPolicy;

    public DownloadObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDownloadException> retryPolicy)
    {
        _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
    }

    public async Task<DownloadObjectCommandResponse> Handle(DownloadObjectCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The stream comes from the first attempt that succeeds. GetStream receives the
            // download information, the object's name and the storage id, and each attempt first
            // checks the token that Polly supplies.
            Stream downloadStream = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
            {
                token.ThrowIfCancellationRequested();
                return await _objectOperationsService.GetStream(request.DownloadObjectInformation, request.ObjectMessage.Name, request.Storage.Id, token).ConfigureAwait(false);
            }, new RemediationRetryContext(request.ObjectMessage), cancellationToken).ConfigureAwait(false);
            
            return new DownloadObjectCommandResponse
            {
                RemediationResult = RemediationResult.Success,
                DownloadStream = downloadStream
            };
        }
        catch (ObjectDownloadException e)
        {
            // The error response leaves DownloadStream at Stream.Null, so callers can still
            // dispose it in the usual way.
            return new DownloadObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e
            };
        }
    }
}
