/*
 * Defines the MediatR request, response and handler that fetch an object's content as a stream
 * through the operations service, retrying on ObjectDownloadException. The response owns the
 * stream it returns, on success and on failure alike.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.azureblob.service
{
    internal sealed class DownloadObjectCommandRequest(StorageMessage storage, ObjectMessage objectMessage, DownloadObjectInformation downloadObjectInformation)
        : IRequest<DownloadObjectCommandResponse>
    {
        public StorageMessage Storage { get; } = storage ?? throw new ArgumentNullException(nameof(storage));
        public ObjectMessage ObjectMessage { get; } = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        public DownloadObjectInformation DownloadObjectInformation { get; } = downloadObjectInformation ?? throw new ArgumentNullException(nameof(downloadObjectInformation));
    }

    /// <summary>
    /// Callers must dispose this response, even on failure, to release the downloaded stream.
    /// </summary>
    internal sealed class DownloadObjectCommandResponse : IAsyncDisposable
    {
        /// <summary>
        /// Defaults to Stream.Null, so disposing a failed response has nothing real to release.
        /// </summary>
        public Stream DownloadStream { get; init; } = Stream.Null;
        public RemediationResult RemediationResult { get; init; }
        public Exception? Exception { get; init; }

        /// <summary>
        /// Disposes the stream, so the response must not be disposed while the stream is still
        /// being read.
        /// </summary>
        public ValueTask DisposeAsync() => DownloadStream.DisposeAsync();
    }

    /// <summary>
    /// Fetches the stream under the ObjectDownloadException retry policy; once retries are exhausted the download is Failed.
    /// </summary>
    internal sealed class DownloadObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectDownloadException> retryPolicy)
        : IRequestHandler<DownloadObjectCommandRequest, DownloadObjectCommandResponse>
    {
        public async Task<DownloadObjectCommandResponse> Handle(DownloadObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Each attempt calls GetStream afresh with Polly's token. The object name and
                // storage id only go into the error message.
                var stream = await retryPolicy.CreateRetryPolicy().ExecuteAsync((_, token) =>
                        objectOperationsService.GetStream(request.DownloadObjectInformation, request.ObjectMessage.Name, request.Storage.Id, token),
                    new RemediationRetryContext(request.ObjectMessage), cancellationToken).ConfigureAwait(false);
                // On success, ownership of the stream passes to the response.
                return new DownloadObjectCommandResponse { RemediationResult = RemediationResult.Success, DownloadStream = stream };
            }
            catch (ObjectDownloadException ex)
            {
                // Only ObjectDownloadException, after the retries, becomes Failed; cancellation
                // and other exceptions propagate.
                return new DownloadObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = ex };
            }
        }
    }
}
