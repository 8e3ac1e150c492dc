/*
 * Uploads a stream to a Google Cloud storage for MediatR callers such as the move handler and the
 * sanitizer. The handler builds the upload information once, then runs the upload through a retry
 * policy whose context carries the object. An ObjectUploadException that escapes the policy
 * becomes an Error response, while other exceptions propagate. The request and response types
 * carry the inputs and the outcome.
 */
using MediatR;
using Polly;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal class UploadObjectCommandHandler : IRequestHandler<UploadObjectCommandRequest, UploadObjectCommandResponse>
    {
        private readonly IObjectOperationsService _objectOperationsService;
        private readonly IObjectInformationBuilder _objectInformationBuilder;
        private readonly IRemediationRetryPolicy<ObjectUploadException> _retryPolicy;

        public UploadObjectCommandHandler(IObjectOperationsService objectOperationsService,
            IRemediationRetryPolicy<ObjectUploadException> retryPolicy, IObjectInformationBuilder objectInformationBuilder)
        {
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
            _objectInformationBuilder = objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
        }

        /// <summary>
        /// Returns Success with the upload result, or Error with the exception. The two callers
        /// read this differently: the move handler turns every non-Success into Failed, while the
        /// sanitizer passes it on unchanged.
        /// </summary>
        public async Task<UploadObjectCommandResponse> Handle(UploadObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Built once, outside the retry, so every attempt uses the same information and
                // the same stream.
                var objectInformation = _objectInformationBuilder.CreateUploadObjectInformation(request.StorageToUpload, request.Account, request.ContentToUpload, request.UploadLocation);
                // A fresh policy is created for each request. The RemediationRetryContext gives
                // the policy access to the object being uploaded.
                var result = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
                    {
                        // Checked on each attempt, so a cancellation between retries stops further
                        // attempts.
                        token.ThrowIfCancellationRequested();
                        return await _objectOperationsService.Upload(objectInformation, token).ConfigureAwait(false);
                    }, new RemediationRetryContext(request.Object),
                    cancellationToken).ConfigureAwait(false);

                return new UploadObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                    UploadObjectResult = result
                };

            }
            catch (ObjectUploadException exception)
            {
                return new UploadObjectCommandResponse()
                {
                    RemediationResult = RemediationResult.Error,
                    Exception = exception
                };
            }
        }
    }

    internal sealed class UploadObjectCommandRequest : IRequest<UploadObjectCommandResponse>
    {
        /// <summary>
        /// Every constructor argument must be non-null. Account is set separately and may stay
        /// null.
        /// </summary>
        public UploadObjectCommandRequest(Stream contentToUpload, ObjectMessage objectMessage,
            GoogleCloudStorageMessage storageToUpload, string uploadLocation, StorageMessage sourceStorage)
        {
            ContentToUpload = contentToUpload ?? throw new ArgumentNullException(nameof(contentToUpload));
            Object = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
            StorageToUpload = storageToUpload ?? throw new ArgumentNullException(nameof(storageToUpload));
            UploadLocation = uploadLocation ?? throw new ArgumentNullException(nameof(uploadLocation));
            SourceStorage = sourceStorage ?? throw new ArgumentNullException(nameof(sourceStorage));
        }

        public Stream ContentToUpload { get; }

        public ObjectMessage Object { get; }

        public GoogleCloudStorageMessage StorageToUpload { get; }

        public string UploadLocation { get; }

        private StorageMessage SourceStorage { get; }

        public AccountMessage Account { get; init; }
    }

    /// <summary>
    /// UploadObjectResult is set only on Success, and Exception only on Error. Callers read
    /// UploadObjectResult after checking for Success.
    /// </summary>
    internal sealed class UploadObjectCommandResponse
    {
        public UploadObjectResult UploadObjectResult { get; init; }

        public Exception Exception { get; init; }

        public RemediationResult RemediationResult { get; init; }
    }
}
