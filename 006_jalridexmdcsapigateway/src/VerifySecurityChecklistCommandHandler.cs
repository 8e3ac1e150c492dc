/*
 * Runs a security checklist verification for a storage. The storage checker must first confirm
 * that the storage exists and is Amazon S3; a verify RPC event is then published and its reply
 * awaited. The outcome is mapped onto the response's three result codes, and the checked storage
 * is echoed whenever the checker found it.
 */
using System;

using MediatR;

using Microsoft.Extensions.Logging;

using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

public class VerifySecurityChecklistCommandHandler: IRequestHandler<VerifySecurityChecklistCommandRequest, VerifySecurityChecklistCommandResponse>
{
    private readonly IStorageChecker _storageChecker;
    private readonly ISecurityChecklistEventPublisher _securityChecklistEventPublisher;

    public VerifySecurityChecklistCommandHandler(IStorageChecker storageChecker, ISecurityChecklistEventPublisher securityChecklistEventPublisher)
    {
        _storageChecker = storageChecker ?? throw new ArgumentNullException(nameof(storageChecker));
        _securityChecklistEventPublisher = securityChecklistEventPublisher ?? throw new ArgumentNullException(nameof(securityChecklistEventPublisher));
    }

    public async Task<VerifySecurityChecklistCommandResponse> Handle(VerifySecurityChecklistCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // A failed check ends the request before any event is published, so the RPC is never sent
        // for a missing or non-S3 storage.
        var checkStorageCommandResponse = await _storageChecker.CheckStorageExistsAndIsOfTypeAmazonS3(request.StorageId, cancellationToken).ConfigureAwait(false);
        if (checkStorageCommandResponse.Result != CheckStorageResult.ResultType.Success)
        {
            // The checker's key and message pass through. Storage is null in the not-found case
            // and set in the wrong-type case.
            return new VerifySecurityChecklistCommandResponse
            {
                Result = VerifySecurityChecklistCommandResponse.ResultType.FailedToCheckStorage,
                ResponseKey = checkStorageCommandResponse.ResponseKey,
                ResponseMessage = checkStorageCommandResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage,
            };
        }
        
        var verifySecurityChecklistRpcResponse = await _securityChecklistEventPublisher.PublishVerifySecurityChecklistRpcEvent(request.StorageId, cancellationToken).ConfigureAwait(false);
        // Any reply result other than Success becomes Failed, with the reply's key and message
        // passed on.
        if (verifySecurityChecklistRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return new VerifySecurityChecklistCommandResponse
            {
                Result = VerifySecurityChecklistCommandResponse.ResultType.Failed,
                ResponseKey = verifySecurityChecklistRpcResponse.ResponseKey,
                ResponseMessage = verifySecurityChecklistRpcResponse.ResponseMessage,
                Storage = checkStorageCommandResponse.Storage,
            };
        }

        // Success uses the fixed success key and message.
        return new VerifySecurityChecklistCommandResponse
        {
            Result = VerifySecurityChecklistCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Storage = checkStorageCommandResponse.Storage,
        };
    }
}
