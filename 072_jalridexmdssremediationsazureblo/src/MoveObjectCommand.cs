using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// The destination is this worker's Azure Blob storage; the source can be any storage type. OriginalObjectPath is
    /// kept apart from SourceObject because the handler rewrites SourceObject.Name.
    /// </summary>
    internal sealed class MoveObjectCommandRequest(StorageMessage source, StorageMessage destination, ObjectMessage sourceObject, ScanMessage scan,
        DownloadObjectInformation objectDownloadInformation, string originalObjectPath) : IRequest<MoveObjectCommandResponse>
    {
        public StorageMessage SourceStorage { get; } = source ?? throw new ArgumentNullException(nameof(source));
        public StorageMessage DestinationStorage { get; } = destination ?? throw new ArgumentNullException(nameof(destination));
        public ObjectMessage SourceObject { get; } = sourceObject ?? throw new ArgumentNullException(nameof(sourceObject));
        public ScanMessage Scan { get; } = scan ?? throw new ArgumentNullException(nameof(scan));
        public DownloadObjectInformation ObjectDownloadInformation { get; } = objectDownloadInformation ?? throw new ArgumentNullException(nameof(objectDownloadInformation));
        public string OriginalObjectPath { get; } = originalObjectPath ?? throw new ArgumentNullException(nameof(originalObjectPath));
        public AccountMessage DestinationAccount { get; init; }
    }

    internal sealed class MoveObjectCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }
        public Exception? Exception { get; init; }
    }

    /// <summary>
    /// Download, upload to the destination, identity lookup, then the moved path recorded on the identity. A failure in
    /// any of the first three returns Failed and skips the rest; the download stream is always disposed.
    /// </summary>
    internal sealed class MoveObjectCommandHandler(IMediator mediator, IEventBusService eventBusService) : IRequestHandler<MoveObjectCommandRequest, MoveObjectCommandResponse>
    {
        public async Task<MoveObjectCommandResponse> Handle(MoveObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await using var download = await mediator.Send(new DownloadObjectCommandRequest(request.SourceStorage, request.SourceObject, request.ObjectDownloadInformation),
                cancellationToken).ConfigureAwait(false);
            if (download.RemediationResult != RemediationResult.Success)
            {
                return new MoveObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = download.Exception };
            }

            // Name is the destination name 055 gives: the file name, or with KeepFolderStructure the object's path in its
            // storage ("a/b.txt"). It is the upload location; the name keeps the last segment only.
            var oldObjectName = request.SourceObject.Name.Split('/').Last();
            var objectPath = request.SourceObject.Name;
            request.SourceObject.Name = oldObjectName;

            var upload = await mediator.Send(new UploadObjectCommandRequest(download.DownloadStream, request.SourceObject, request.DestinationStorage, objectPath)
                { Account = request.DestinationAccount }, cancellationToken).ConfigureAwait(false);
            if (upload.RemediationResult != RemediationResult.Success)
            {
                return new MoveObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = upload.Exception };
            }

            // The identity is looked up by the original path, not the rewritten one.
            var identity = await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(request.OriginalObjectPath,
                    request.SourceObject.Hash, request.SourceStorage.Id, request.Scan.GetProcessingType(), request.SourceObject.LastModified))),
                MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);
            if (identity.Result != RpcResponse.ResultType.Success)
            {
                return new MoveObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new ArgumentNullException(nameof(identity), "Object identity missing for " + request.OriginalObjectPath)
                };
            }

            await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateObjectIdentityActionsDbRequest,
                JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest
                {
                    ObjectIdentityId = identity.ObjectIdentityId,
                    RemediationDetails = new RemediationDetails(DateTime.UtcNow, upload.UploadObjectResult.Path, IdentityActionRemediationType.Moved)
                }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

            return new MoveObjectCommandResponse { RemediationResult = RemediationResult.Success };
        }
    }
}
