/*
 * Uploads content to a storage under a retry policy and returns the upload result. The upload
 * information is built once, before retrying starts, and every attempt reuses it. An
 * ObjectUploadException that is still thrown when the policy gives up becomes an Error response.
 * Any other exception type propagates, including one thrown by the builder.
 */
using MediatR;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal class UploadObjectCommandHandler : IRequestHandler<UploadObjectCommandRequest, UploadObjectCommandResponse>
{
    private readonly IObjectOperationsService _objectOperationsService;
    private readonly IObjectInformationBuilder _objectInformationBuilder;
    private readonly IRemediationRetryPolicy<ObjectUploadException> _retryPolicy;

    public UploadObjectCommandHandler(IObjectOperationsService objectOperationsService, IRemediationRetryPolicy<ObjectUploadException> retryPolicy,
        IObjectInformationBuilder objectInformationBuilder)
    {
        _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        _objectInformationBuilder = objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
    }
    
    public async Task<UploadObjectCommandResponse> Handle(UploadObjectCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            // This is built outside the retry delegate, so an exception here is not retried. It
            // combines the target storage, the account, the content and the upload location.
            ObjectUploadInformation objectUploadInformation = _objectInformationBuilder.CreateUploadObjectInformation(request.StorageToUpload, request.Account, request.ContentToUpload, request.UploadLocation);
            UploadObjectResult uploadObjectResult = await _retryPolicy.CreateRetryPolicy().ExecuteAsync(async (_, token) =>
            {
                token.ThrowIfCancellationRequested();
                return await _objectOperationsService.Upload(objectUploadInformation, token).ConfigureAwait(false);
            }, new RemediationRetryContext(request.Object), cancellationToken).ConfigureAwait(false);
            
            // UploadObjectResult carries the path that the move handler records. It stays null on
            // the Error response.
            return new UploadObjectCommandResponse
            { 
                RemediationResult = RemediationResult.Success,
                UploadObjectResult = uploadObjectResult
            };
        }
        catch (ObjectUploadException e)
        {
            return new UploadObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e
            };
        }
    }
}
