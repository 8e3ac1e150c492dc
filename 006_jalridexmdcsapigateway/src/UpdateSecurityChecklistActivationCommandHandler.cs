/*
 * Turns security checklist activation on or off for a storage. It first validates the storage
 * through the storage checker, then sends the change as an RPC event and waits for the reply. A
 * failed check returns before any event is published. Every response echoes the requested
 * IsEnabled value and the checked storage, so an audit of the response can record what was asked
 * even when the request failed.
 */
using System;

using MediatR;

using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

public sealed class UpdateSecurityChecklistActivationCommandHandler: IRequestHandler<UpdateSecurityChecklistActivationCommandRequest, UpdateSecurityChecklistActivationCommandResponse>
{
    private readonly ISecurityChecklistEventPublisher _securityChecklistEventPublisher;
    private readonly IStorageChecker _storageChecker;
    
    public UpdateSecurityChecklistActivationCommandHandler(ISecurityChecklistEventPublisher securityChecklistEventPublisher, IStorageChecker storageChecker)
    {
        _securityChecklistEventPublisher = securityChecklistEventPublisher ?? throw new ArgumentNullException(nameof(securityChecklistEventPublisher));
        _storageChecker = storageChecker ?? throw new ArgumentNullException(nameof(storageChecker));
    }
    
    public async Task<UpdateSecurityChecklistActivationCommandResponse> Handle(UpdateSecurityChecklistActivationCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var checkStorageCommandResponse = await _storageChecker.CheckStorageExistsAndIsOfTypeAmazonS3(request.StorageId, cancellationToken).ConfigureAwait(false);
        // Any non-Success check result maps to FailedToCheckStorage. The checker's own key and
        // message pass through, so callers can still tell "not found" apart from "wrong type".
        if (checkStorageCommandResponse.Result != CheckStorageResult.ResultType.Success)
        {
            return new UpdateSecurityChecklistActivationCommandResponse
            {
                Result = UpdateSecurityChecklistActivationCommandResponse.ResultType.FailedToCheckStorage,
                ResponseKey = checkStorageCommandResponse.ResponseKey,
                ResponseMessage = checkStorageCommandResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage,
                IsEnabled = request.IsEnabled,
            };
        }
        
        var updateSecurityChecklistActivationRpcResponse = await _securityChecklistEventPublisher.PublishUpdateSecurityChecklistActivationRpcEvent(request.StorageId, request.IsEnabled, cancellationToken).ConfigureAwait(false);
        // The RPC reply's key and message are passed on unchanged, while its result is folded into
        // the single Failed code.
        if (updateSecurityChecklistActivationRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return new UpdateSecurityChecklistActivationCommandResponse
            {
                Result = UpdateSecurityChecklistActivationCommandResponse.ResultType.Failed,
                ResponseKey = updateSecurityChecklistActivationRpcResponse.ResponseKey,
                ResponseMessage = updateSecurityChecklistActivationRpcResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage,
                IsEnabled = request.IsEnabled,
            };
        }

        // Unlike the check failure, success sets the fixed key and message pair directly here.
        return new UpdateSecurityChecklistActivationCommandResponse
        {
            Result = UpdateSecurityChecklistActivationCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Storage = checkStorageCommandResponse.Storage,
            IsEnabled = request.IsEnabled,
        };
    }
}
