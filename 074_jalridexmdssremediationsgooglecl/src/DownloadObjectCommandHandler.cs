/*
 * Handles the MediatR download request by fetching an object's content as a stream under a retry
 * policy. The stream, or the download exception once retries are exhausted, comes back in a
 * DownloadObjectCommandResponse instead of being thrown.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal class DownloadObjectCommandHandler : IRequestHandler<DownloadObjectCommandRequest, DownloadObjectCommandResponse>
    {
        private readonly IObjectOperationsService _objectOperationsService;
        private readonly IRemediationRetryPolicy<ObjectDownloadException> _retryPolicy;

        public DownloadObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDownloadException> retryPolicy)
        {
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        }
        /// <summary>
        /// Fetches the stream under the ObjectDownloadException retry policy. On Failure the stream
        /// stays Stream.Null, so disposing the response is still valid.
        /// </summary>
        public async Task<DownloadObjectCommandResponse> Handle(DownloadObjectCommandRequest request, CancellationToken cancellationToken)
        {
            // A token that is already cancelled throws before the policy is created, so no
            // download is attempted.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A new policy is created for every request; the value returned by the last
                // successful attempt becomes the response stream.
                Stream stream = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
                {
                    token.ThrowIfCancellationRequested();

                    // Only the object name and storage id are passed, together with the download
                    // information.
                    return await _objectOperationsService.GetStream(request.DownloadObjectInformation, request.ObjectMessage.Name, request.Storage.Id, token).ConfigureAwait(false);

                }, new RemediationRetryContext(request.ObjectMessage), cancellationToken).ConfigureAwait(false);
            
                // The stream passes to the caller with the response, and this handler never
                // disposes it.
                return new DownloadObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                    DownloadStream = stream
                };
            }
            catch (ObjectDownloadException ex)
            {
                // Only ObjectDownloadException is caught, so cancellation and other exceptions
                // still reach the caller.
                return new DownloadObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = ex
                };
            }
        }
    }
}
