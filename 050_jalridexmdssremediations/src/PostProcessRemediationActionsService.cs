/*
 * Handles the post-process RPC for this worker's protocol. Once OnStarted has subscribed, each
 * request may delete the moved original, and every request gets a response; no exception escapes.
 */
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Finishes a move after the central service has recorded it: deletes the original from its storage
/// when the event says so.
/// </summary>
public sealed class PostProcessRemediationActionsService(IEventBusService eventBusService, IObjectOperationsService objectOperationsService)
    : IPostProcessRemediationActionsService
{
    public Task OnStarted(CancellationToken cancellationToken = default) =>
        eventBusService.SubscribeToRemediationActionPostProcessRpcEvent(Handle, cancellationToken);

    private async Task<RemediationActionPostProcessRpcResponse> Handle(RemediationActionPostProcessRpcEvent postProcessRpcEvent, CancellationToken cancellationToken)
    {
        try
        {
            // When the event asks for no deletion, the handler does nothing and reports success.
            if (postProcessRpcEvent.ShouldDeleteMovedFile)
            {
                var (objectMessage, storageMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, StorageMessage>(postProcessRpcEvent.ObjectMetadata, postProcessRpcEvent.StorageMetadata);
                // The storage message carries only an account id, so the account is fetched by id
                // and tenant before deleting.
                var account = await eventBusService.GetAccount(storageMessage.AccountId, postProcessRpcEvent.TenantId, cancellationToken).ConfigureAwait(false);
                await objectOperationsService.Delete(storageMessage, account, objectMessage, cancellationToken).ConfigureAwait(false);
            }
            return RemediationActionPostProcessRpcResponse.CreateRemediationActionPostProcessRpcSuccessResponse();
        }
        catch (OperationCanceledException e)
        {
            return RemediationActionPostProcessRpcResponse.CreateRemediationResponse(e, RpcResponse.ResultType.Error, PostProcessRemediationResult.Cancelled);
        }
        catch (Exception e)
        {
            Log.Error(e, "Post-process of {action} failed", postProcessRpcEvent.Action);
            return RemediationActionPostProcessRpcResponse.CreateRemediationResponse(e, RpcResponse.ResultType.Error, PostProcessRemediationResult.Error);
        }
    }
}
