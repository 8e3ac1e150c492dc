/*
 * Enables every security checklist item on a storage in two steps. First the storage checker
 * confirms that the storage exists and is Amazon S3; then the checklist publisher sends an RPC
 * event and returns its reply. A failed check returns FailedToCheckStorage with the checker's key,
 * message and storage. A failed RPC returns Failed with the RPC's key and message. Both the RPC
 * failure and the success response carry the storage from the check, and success uses a fixed key
 * and message.
 */
using MediatR;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

public class EnableAllSecurityChecklistItemsCommandHandler : IRequestHandler<EnableAllSecurityChecklistItemsCommandRequest, EnableAllSecurityChecklistItemsCommandResponse>
{
    private readonly IStorageChecker _storageChecker;
    private readonly ISecurityChecklistEventPublisher _securityChecklistEventPublisher;

    public EnableAllSecurityChecklistItemsCommandHandler(IStorageChecker storageChecker, ISecurityChecklistEventPublisher securityChecklistEventPublisher)
    {
        _storageChecker = storageChecker ?? throw new ArgumentNullException(nameof(storageChecker));
        _securityChecklistEventPublisher = securityChecklistEventPublisher ?? throw new ArgumentNullException(nameof(securityChecklistEventPublisher));
    }

    public async Task<EnableAllSecurityChecklistItemsCommandResponse> Handle(EnableAllSecurityChecklistItemsCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The check comes first so that no RPC is sent for a storage that is missing or not S3.
        var checkStorageCommandResponse = await _storageChecker.CheckStorageExistsAndIsOfTypeAmazonS3(request.StorageId, cancellationToken).ConfigureAwait(false);
        // Any check result other than Success stops the handler here.
        if (checkStorageCommandResponse.Result != CheckStorageResult.ResultType.Success)
        {
            return new EnableAllSecurityChecklistItemsCommandResponse
            {
                Result = EnableAllSecurityChecklistItemsCommandResponse.ResultType.FailedToCheckStorage,
                ResponseKey = checkStorageCommandResponse.ResponseKey,
                ResponseMessage = checkStorageCommandResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage
            };
        }

        // The request's StorageId is sent, not the checked storage object.
        var enableAllSecurityChecklistItemsResponse = await _securityChecklistEventPublisher.PublishEnableAllSecurityChecklistItemsRpcEvent(request.StorageId, cancellationToken).ConfigureAwait(false);
        // Any RPC result other than Success is reported as Failed, passing through the RPC's own
        // key and message.
        if (enableAllSecurityChecklistItemsResponse.Result != RpcResponse.ResultType.Success)
        {
            return new EnableAllSecurityChecklistItemsCommandResponse
            {
                Result = EnableAllSecurityChecklistItemsCommandResponse.ResultType.Failed,
                ResponseKey = enableAllSecurityChecklistItemsResponse.ResponseKey,
                ResponseMessage = enableAllSecurityChecklistItemsResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage
            };
        }

        return new EnableAllSecurityChecklistItemsCommandResponse
        {
            Result = EnableAllSecurityChecklistItemsCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Storage = checkStorageCommandResponse.Storage
        };
    }
}
