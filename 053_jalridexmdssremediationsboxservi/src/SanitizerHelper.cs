/*
 * Renames an original object to a temporary name and keeps the identity and information stores in
 * step with the rename. RenameOriginalObject looks up the original's identity over RPC, then sends
 * a MediatR rename command. After that it links a RollbackToOriginal identity for the renamed
 * object, copies the rename result into the caller's ObjectMessage, and saves that updated message
 * as object information. The lookup must succeed before the rename runs. The store updates happen
 * only after a successful rename.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.box.service
{
    internal interface ISanitizerHelper
    {
        Task<RenameObjectCommandResponse> RenameOriginalObject(RenameOriginalData renameOriginalData, CancellationToken cancellationToken = default);
    }

    internal sealed class SanitizerHelper : ISanitizerHelper
    {
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;

        public SanitizerHelper(IMediator mediator, IEventBusService eventBusService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        /// <summary>
        /// Returns the rename command's own response both on success and on rename failure, so
        /// callers read RenameObjectResult from it. Only a failed identity lookup produces a
        /// response built here.
        /// </summary>
        public async Task<RenameObjectCommandResponse> RenameOriginalObject(RenameOriginalData renameOriginalData, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Computed once so the lookup and the later link request use the same processing type.
            var processingType = renameOriginalData.Scan.GetProcessingType();

            var getObjectIdentityDbEventRpcResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
                    ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                    JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(
                        renameOriginalData.OriginalObject.Path,
                        renameOriginalData.OriginalObject.Hash,
                        renameOriginalData.CurrentStorage.Id,
                        processingType,
                        renameOriginalData.OriginalObject.LastModified))), MessagePriority.Medium) { TenantId = null }
                , cancellationToken).ConfigureAwait(false);
            // No rename is attempted when the identity is missing, so the object keeps its old
            // name and the failure is returned instead of thrown.
            if (getObjectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
            {
                return new RenameObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new ArgumentNullException(nameof(getObjectIdentityDbEventRpcResponse), $"Object identity missing for {renameOriginalData.OriginalObject.Path}")
                };
            }

            // The same temporary name is written back to OriginalObject.Name after the link
            // request.
            var newObjectName = RenameObjectHelpers.GetTempObjectName(renameOriginalData.OriginalObject.Name);
            var renameObjectCommandResponse = await _mediator
                .Send(new RenameObjectCommandRequest(renameOriginalData.CurrentStorage, renameOriginalData.OriginalObject, newObjectName), cancellationToken)
                .ConfigureAwait(false);
            // A failed rename is returned as is and skips every store update, so the records still
            // describe the object under its old name.
            if (renameObjectCommandResponse.RemediationResult != RemediationResult.Success)
            {
                return renameObjectCommandResponse;
            }

            // Trebuie sa modificam ObjectIdentity si linking
            await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
                    ObjectIdentityDbEventType.CreateAndLinkObjectIdentityDbRequest,
                    JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest { ObjectIdentityId = getObjectIdentityDbEventRpcResponse.ObjectIdentityId, CreateAndLinkObjectIdentityData = new CreateAndLinkObjectIdentityData(
                            renameObjectCommandResponse.RenameObjectResult.Etag,
                            renameObjectCommandResponse.RenameObjectResult.Path,
                            renameOriginalData.CurrentStorage.Id,
                            processingType,
                            ObjectIdentityType.RollbackToOriginal,
                            IdentityActionRemediationType.Renamed,
                            renameObjectCommandResponse.RenameObjectResult.LastModifiedTime) }), MessagePriority.Medium) { TenantId = null } 
                , cancellationToken).ConfigureAwait(false);

            // Trebuie sa actualizam ObjectId-ul cu noile date
            renameOriginalData.OriginalObject.Name = newObjectName;
            // The caller's ObjectMessage is changed in place, so after this call its name, path,
            // hash and last-modified time describe the renamed object. The hash takes the Etag
            // from the rename result. These assignments come after the link request, which already
            // read the same rename values.
            renameOriginalData.OriginalObject.Path = renameObjectCommandResponse.RenameObjectResult.Path;
            renameOriginalData.OriginalObject.Hash = renameObjectCommandResponse.RenameObjectResult.Etag;
            renameOriginalData.OriginalObject.LastModified = renameObjectCommandResponse.RenameObjectResult.LastModifiedTime;

            // Trebuie sa salvam ObjectInformation
            await _eventBusService
                .PublishRpc<ObjectInformationDbRpcResponse>(
                    new ObjectInformationDbRpcEvent(
                        ObjectInformationDbEventType.UpdateObjectInformationDbRequest,
                        renameOriginalData.OriginalObject.Id,
                        JsonParser<ObjectMessage>.Serialize(renameOriginalData.OriginalObject), MessagePriority.Medium) { TenantId = null },
                    cancellationToken).ConfigureAwait(false);

            // Before this return, the updated message was saved as object information keyed by
            // OriginalObject.Id, which this method does not change.
            return renameObjectCommandResponse;
        }
    }
}
