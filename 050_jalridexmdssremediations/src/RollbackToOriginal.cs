/*
 * Carries a bus request to put an original back in place of its sanitized copy, and a MediatR
 * handler that does this through the object operations service. The handler deletes the object
 * named by the request's ObjectName, then renames the original from its temporary name back to its
 * own name. Because the delete comes first, a failed delete leaves the temporary-named original
 * untouched. Every failure except cancellation is logged and answered as an Error response that
 * carries the exception.
 */
using jalridex.mdss.eventbus.common;
using MediatR;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// RPC "rollback_action_source_start_{protocol}": put an original back in place of its sanitized copy.
/// </summary>
[Serializable]
public sealed class RollbackToOriginalRpcEvent : EventBusInternalMessage
{
    public required string ObjectMetadata { get; set; }
    public required string ScanMetadata { get; set; }
    public required string StorageMetadata { get; set; }
    public string AccountMetadata { get; set; }
    public required ProtocolType StorageProtocolType { get; set; }
    public string CdrConvertedName { get; set; }
}

[Serializable]
public sealed class RollbackToOriginalRpcResponse : RpcResponse;

/// <summary>
/// Removes the sanitized copy named <see cref="ObjectName"/> and renames the original back from its
/// temporary name (<see cref="RenameObjectHelpers.GetTempObjectName"/>).
/// </summary>
public sealed class RollbackToOriginalCommandRequest(ObjectMessage objectMessage, StorageMessage storageMessage, string objectName,
    string objectIdentityId, ProcessingType processingType) : IRequest<RollbackToOriginalCommandResponse>
{
    public ObjectMessage ObjectMessage { get; } = objectMessage;
    public StorageMessage StorageMessage { get; } = storageMessage;
    public string ObjectName { get; } = objectName;
    public string ObjectIdentityId { get; } = objectIdentityId;
    public ProcessingType ProcessingType { get; } = processingType;
    /// <summary>
    /// Account is optional and is passed as is to both storage calls.
    /// </summary>
    public AccountMessage Account { get; init; }
}

public sealed class RollbackToOriginalCommandResponse
{
    public RemediationResult RemediationResult { get; init; }
    public Exception Exception { get; init; }
}

public sealed class RollbackToOriginalCommandHandler(IObjectOperationsService objectOperationsService)
    : IRequestHandler<RollbackToOriginalCommandRequest, RollbackToOriginalCommandResponse>
{
    public async Task<RollbackToOriginalCommandResponse> Handle(RollbackToOriginalCommandRequest request, CancellationToken cancellationToken)
    {
        // The incoming object message describes the original under its own name, and WithName
        // derives from it both the sanitized copy and the temporary-named original.
        var original = request.ObjectMessage;
        try
        {
            await objectOperationsService.Delete(request.StorageMessage, request.Account, original.WithName(request.ObjectName), cancellationToken).ConfigureAwait(false);
            await objectOperationsService.Rename(request.StorageMessage, request.Account,
                original.WithName(RenameObjectHelpers.GetTempObjectName(original.Name)), original.Name, cancellationToken).ConfigureAwait(false);
            return new RollbackToOriginalCommandResponse { RemediationResult = RemediationResult.Success };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Rollback to original failed for object {objectId}", original.Id);
            return new RollbackToOriginalCommandResponse { RemediationResult = RemediationResult.Error, Exception = e };
        }
    }
}
