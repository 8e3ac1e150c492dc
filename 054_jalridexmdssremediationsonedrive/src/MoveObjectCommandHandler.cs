/*
 * Moves an object from one OneDrive storage to another through MediatR and the event bus. It
 * downloads the source, uploads that stream to the destination under the object's path with the
 * parent folder derived from it, and looks up the object's identity. It then records the move on
 * that identity. Each failed step returns a Failed response with the step's exception, so no later
 * step runs. The downloaded stream is disposed in the finally block once the download has
 * returned, on every path that follows.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.onedrive.service
{
    internal class MoveObjectCommandHandler : IRequestHandler<MoveObjectCommandRequest, MoveObjectCommandResponse>
    {
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;

        public MoveObjectCommandHandler(IMediator mediator, IEventBusService eventBusService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task<MoveObjectCommandResponse> Handle(MoveObjectCommandRequest request, CancellationToken cancellationToken)
        {
            // Stops before the download is sent; cancellation surfaces as an exception, not as a
            // Failed response.
            cancellationToken.ThrowIfCancellationRequested();

            // Sent before the try block, so if Send itself throws there is no response to dispose.
            DownloadObjectCommandResponse downloadObjectCommandResponse = await _mediator.Send<DownloadObjectCommandResponse>(new DownloadObjectCommandRequest(request.SourceStorage, request.SourceObject, request.ObjectDownloadInformation), cancellationToken).ConfigureAwait(false);

            try
            {
                if (downloadObjectCommandResponse.RemediationResult != RemediationResult.Success)
                {
                    return new MoveObjectCommandResponse
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = downloadObjectCommandResponse.Exception
                    };
                }

                // Name is the destination name 055 gives: the file name, or with KeepFolderStructure the
                // object's path in its storage ("a/b.txt"). It is the upload location, its folder ("a") the
                // upload's parent folder, and then Name is set to its last segment ("b.txt").
                string objectPath = request.SourceObject.Name;
                // For a deeper path such as "x/y/b.txt", the last segment is "b.txt" and the
                // parent folder path becomes "x/y".
                string oldObjectName = request.SourceObject.Name.Split('/').Last();
                // Changes the caller's SourceObject in place, and the upload sees the shortened
                // name. The identity lookup below keys on OriginalObjectPath, not on this name.
                request.SourceObject.Name = oldObjectName;
                var uploadInfo = request.OneDriveUploadInfo;

                // Copies the request's owner, OData type, drive and parent folder id into a new
                // OneDriveUploadInfo that also carries the parent folder path.
                // Path.GetDirectoryName returns backslashes on Windows, so Replace turns them back
                // into '/'. The upload uses the destination account.
                UploadObjectCommandResponse uploadResult = await _mediator.Send<UploadObjectCommandResponse>(
                    new UploadObjectCommandRequest(downloadObjectCommandResponse.DownloadStream, request.SourceObject, request.DestinationStorage, objectPath,
                       request.SourceStorage, new OneDriveUploadInfo(uploadInfo.OwnerId, uploadInfo.ODataType, uploadInfo.DriveId, uploadInfo.ParentFolderId,
                           Path.GetDirectoryName(objectPath)?.Replace('\\', '/'))) { Account = request.DestinationAccount }, cancellationToken).ConfigureAwait(false);
                
                // The upload handler reports failure as Error; here any non-Success result becomes
                // Failed.
                if (uploadResult.RemediationResult != RemediationResult.Success)
                {
                    return new MoveObjectCommandResponse
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = uploadResult.Exception
                    };
                }
            
                // Finds the object's identity by its original path, hash, source storage id, the
                // scan's processing type and last modified time. TenantId is cleared on the event.
                ObjectIdentityDbEventRpcResponse getObjectIdentityDbResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(
                    new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                        JsonParser<GetObjectIdentityDbRequest>.Serialize(
                            new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(request.OriginalObjectPath,
                                request.SourceObject.Hash, request.SourceStorage.Id,
                                request.Scan.GetProcessingType(), request.SourceObject.LastModified))), MessagePriority.Medium) { TenantId = null },
                    cancellationToken).ConfigureAwait(false);

                // When the lookup does not succeed, the response carries an ArgumentNullException
                // naming the original path.
                if (getObjectIdentityDbResponse.Result != RpcResponse.ResultType.Success)
                {
                    return new MoveObjectCommandResponse
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new ArgumentNullException(nameof(getObjectIdentityDbResponse), "Object identity missing for " + request.OriginalObjectPath)
                    };
                }

                // Records a Moved remediation on the identity, with the current UTC time and the
                // uploaded copy's path. The RPC's response is not read, so the move returns
                // Success regardless.
                await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(
                    new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateObjectIdentityActionsDbRequest,
                        JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(
                            new UpdateObjectIdentityActionsDbRequest { ObjectIdentityId = getObjectIdentityDbResponse.ObjectIdentityId, RemediationDetails = new RemediationDetails(DateTime.UtcNow, uploadResult.UploadObjectResult.Path,
                                    IdentityActionRemediationType.Moved) }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

                return new MoveObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                };
            }
            finally
            {
                // Runs on every return above, including download failures, which dispose the
                // default Stream.Null.
                await downloadObjectCommandResponse.DisposeAsync();
            }
        }
    }
}
