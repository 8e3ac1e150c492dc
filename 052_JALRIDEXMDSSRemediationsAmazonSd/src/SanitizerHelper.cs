/*
 * Renames an original object to a temporary name and brings the database records up to date.
 * RenameOriginalObject looks up the object's identity, renames it through MediatR, and then
 * creates an Original/Renamed identity linked to the existing one. It then writes the new name,
 * path, Etag and timestamp into the caller's OriginalObject and sends that object as an
 * information update. An identity lookup or rename failure returns early, and no database update
 * is sent.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MediatR;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class SanitizerHelper : ISanitizerHelper
{
    private readonly IMediator _mediator;

    private readonly IEventBusService _eventBusService;

    public SanitizerHelper(IMediator mediator, IEventBusService eventBusService)
    {
        // Both dependencies are required; a null throws at construction.
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    /// <summary>
    /// Rename original object and publish db messages for updating object information and object identity data
    /// </summary>
    /// <param name="renameOriginalData">A DTO containing information about original object and storage that holds the object</param>
    /// <param name="cancellationToken">A token that is signaled when the operation should be cancelled</param>
    [PublicAPI]
    public async Task<RenameObjectCommandResponse> RenameOriginalObject(RenameOriginalData renameOriginalData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var processingType = renameOriginalData.Scan.GetProcessingType();

        // Unlike Sanitizer, the lookup uses CurrentStorage's Id, the storage that holds the object
        // now.
        var getObjectIdentityDbEventRpcResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentity,
            JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(renameOriginalData.OriginalObject.Path,
                renameOriginalData.OriginalObject.Hash, renameOriginalData.CurrentStorage.Id, processingType,
                renameOriginalData.OriginalObject.LastModified)))), cancellationToken).ConfigureAwait(false);

        if (getObjectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            // Returns before renaming, so a missing identity leaves the object untouched.
            return new RenameObjectCommandResponse { RemediationResult = RemediationResult.Failed, Exception = new ArgumentNullException(nameof(getObjectIdentityDbEventRpcResponse), "Object identity missing for " + renameOriginalData.OriginalObject.Path) };
        }

        var newObjectName = RenameObjectHelpers.GetTempObjectName(renameOriginalData.OriginalObject.Name);
        var renameObjectCommandResponse = await _mediator.Send(new RenameObjectCommandRequest(renameOriginalData.CurrentStorage, renameOriginalData.OriginalObject, newObjectName) { Account = renameOriginalData.CurrentAccount }, cancellationToken).ConfigureAwait(false);

        // A failed rename is returned as is, and no identity or information records are written.
        if (renameObjectCommandResponse.RemediationResult != RemediationResult.Successful)
        {
            return renameObjectCommandResponse;
        }

        // The reply is ignored, so the steps below run even if creating the identity fails.
        await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(
            new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.Create, JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest(getObjectIdentityDbEventRpcResponse.ObjectIdentityId,
                new CreateAndLinkObjectIdentityData(
                    renameObjectCommandResponse.RenameObjectResult!.Etag,
                    renameObjectCommandResponse.RenameObjectResult.Path,
                    renameOriginalData.CurrentStorage.Id,
                    processingType,
                    ObjectIdentityType.Original,
                    IdentityActionRemediationType.Renamed,
                    renameObjectCommandResponse.RenameObjectResult.LastModifiedTime)))), cancellationToken).ConfigureAwait(false);

        // These assignments change the caller's object and must come before the serialization
        // below, so that the update carries the renamed path, Etag and timestamp instead of the
        // old ones.
        renameOriginalData.OriginalObject.Name = newObjectName;
        renameOriginalData.OriginalObject.Path = renameObjectCommandResponse.RenameObjectResult.Path;
        renameOriginalData.OriginalObject.Hash = renameObjectCommandResponse.RenameObjectResult.Etag;
        renameOriginalData.OriginalObject.LastModified = renameObjectCommandResponse.RenameObjectResult.LastModifiedTime;

        // The update is keyed by the object's unchanged Id; its reply is not checked.
        await _eventBusService.PublishRpc<ObjectInformationDbRpcResponse>(new ObjectInformationDbRpcEvent(ObjectInformationDbEventType.Update, renameOriginalData.OriginalObject.Id, JsonParser<ObjectMessage>.Serialize(renameOriginalData.OriginalObject)), cancellationToken).ConfigureAwait(false);

        // The rename response is returned even though the later database calls may have failed.
        return renameObjectCommandResponse;
    }
}
