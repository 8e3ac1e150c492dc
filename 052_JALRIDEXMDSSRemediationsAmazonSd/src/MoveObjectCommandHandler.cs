/*
 * Moves an object by chaining two commands through the mediator: a download from the source
 * storage, then an upload to the destination. It then records the move against the object's
 * identity with two RPC calls on the event bus. Each step runs only if the step before it
 * succeeded, and the first failure is returned as an Error response. The source object is not
 * deleted here. The download response is disposed when the method exits, which closes the stream
 * that the upload read from.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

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
        cancellationToken.ThrowIfCancellationRequested();
        // await using keeps the download stream open through the upload and disposes it on every
        // exit, including the early returns below.
        await using DownloadObjectCommandResponse downloadObjectCommandResponse = await _mediator.Send(new DownloadObjectCommandRequest(request.SourceStorage, request.SourceObject, request.ObjectDownloadInformation), cancellationToken).ConfigureAwait(false);
        if (downloadObjectCommandResponse.RemediationResult != RemediationResult.Success)
        {
            return new MoveObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = downloadObjectCommandResponse.Exception
            };
        }
        // The downloaded stream is passed straight to the upload, together with the source object,
        // its name, both storages and the destination account.
        UploadObjectCommandResponse uploadResult = await _mediator.Send(new UploadObjectCommandRequest(downloadObjectCommandResponse.DownloadStream, request.SourceObject, request.DestinationStorage, request.SourceObject.Name, request.SourceStorage) { Account = request.DestinationAccount }, cancellationToken).ConfigureAwait(false);
        if (uploadResult.RemediationResult != RemediationResult.Success)
        {
            return new MoveObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = uploadResult.Exception
            };
        }
            
        // The identity lookup is keyed by the original path, the hash, the source storage id, the
        // scan's processing type and the last-modified time.
        var getObjectIdentityDbRequest = new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(request.OriginalObjectPath, request.SourceObject.Hash, request.SourceStorage.Id, request.Scan.GetProcessingType(), request.SourceObject.LastModified));
        ObjectIdentityDbEventRpcResponse getObjectIdentityDbResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.Get, JsonParser<GetObjectIdentityDbRequest>.Serialize(getObjectIdentityDbRequest))
            , cancellationToken).ConfigureAwait(false);
        // Any RPC result other than Success is reported as a missing identity. At this point the
        // upload has already taken place.
        if (getObjectIdentityDbResponse.Result != RpcResponse.ResultType.Success)
        {
            return new MoveObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = new ArgumentNullException(nameof(getObjectIdentityDbResponse), $"Object identity missing for {request.OriginalObjectPath}")
            };
        }
        // This records a Moved action with the current UTC time and the uploaded object's path.
        // The method returns Success once this call completes.
        var updateObjectIdentityActionsDbRequest = new UpdateObjectIdentityActionsDbRequest(getObjectIdentityDbResponse.ObjectIdentityId, new RemediationDetails(DateTime.UtcNow, uploadResult.UploadObjectResult.Path, IdentityActionRemediationType.Moved));
        await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateActions, JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(updateObjectIdentityActionsDbRequest))
            , cancellationToken).ConfigureAwait(false);
        return new MoveObjectCommandResponse
        {
            RemediationResult = RemediationResult.Success
        };
    }
}
