/*
 * Carries one upload through MediatR. The request holds the stream, the object it belongs to, and
 * the target storage and location, and it rejects null for any of these at construction. The
 * handler turns the upload outcome into a response value, so callers check RemediationResult
 * instead of catching upload failures.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.azureblob.service
{
    internal sealed class UploadObjectCommandRequest(Stream contentToUpload, ObjectMessage objectMessage, StorageMessage storageToUpload, string uploadLocation)
        : IRequest<UploadObjectCommandResponse>
    {
        public Stream ContentToUpload { get; } = contentToUpload ?? throw new ArgumentNullException(nameof(contentToUpload));
        public ObjectMessage Object { get; } = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        public StorageMessage StorageToUpload { get; } = storageToUpload ?? throw new ArgumentNullException(nameof(storageToUpload));
        public string UploadLocation { get; } = uploadLocation ?? throw new ArgumentNullException(nameof(uploadLocation));
        /// <summary>
        /// Account is optional and may stay null; it is handed as is to the object information
        /// builder.
        /// </summary>
        public AccountMessage Account { get; init; }
    }

    /// <summary>
    /// On success UploadObjectResult is set and Exception is null. On error the reverse holds.
    /// </summary>
    internal sealed class UploadObjectCommandResponse
    {
        public UploadObjectResult UploadObjectResult { get; init; }
        public Exception Exception { get; init; }
        public RemediationResult RemediationResult { get; init; }
    }

    /// <summary>
    /// Builds the upload information once and sends it through the ObjectUploadException retry policy; the exception that
    /// escapes the policy becomes an Error response.
    /// </summary>
    internal sealed class UploadObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectUploadException> retryPolicy,
        IObjectInformationBuilder objectInformationBuilder) : IRequestHandler<UploadObjectCommandRequest, UploadObjectCommandResponse>
    {
        public async Task<UploadObjectCommandResponse> Handle(UploadObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The information is built once, outside the policy, so every retry reuses the
                // same object and the same stream. Nothing here rewinds the stream between
                // attempts.
                var information = objectInformationBuilder.CreateUploadObjectInformation(request.StorageToUpload, request.Account, request.ContentToUpload, request.UploadLocation);
                // The RemediationRetryContext carries the request's object into the policy. Only
                // ObjectUploadException is caught, so cancellation and errors from the information
                // builder propagate to the sender.
                var result = await retryPolicy.CreateRetryPolicy().ExecuteAsync((_, token) => objectOperationsService.Upload(information, token),
                    new RemediationRetryContext(request.Object), cancellationToken).ConfigureAwait(false);
                return new UploadObjectCommandResponse { RemediationResult = RemediationResult.Success, UploadObjectResult = result };
            }
            catch (ObjectUploadException exception)
            {
                return new UploadObjectCommandResponse { RemediationResult = RemediationResult.Error, Exception = exception };
            }
        }
    }
}
