/*
 * Subscribes a handler that does no preparation and answers every pre-process RPC at once.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Answers the pre-process RPC for protocols that need nothing prepared before an action runs.
/// </summary>
public sealed class PreProcessRemediationActionsService(IEventBusService eventBusService) : IPreProcessRemediationActionsService
{
    /// <summary>
    /// This worker receives no pre-process requests until this subscription is made.
    /// </summary>
    public Task OnStarted(CancellationToken cancellationToken = default) =>
        eventBusService.SubscribeToRemediationActionPreProcessRpcEvent(Handle, cancellationToken);

    /// <summary>
    /// The token is checked once: a cancelled request gets an Error response marked Cancelled, and
    /// anything else succeeds immediately.
    /// </summary>
    private static Task<RemediationActionPreProcessRpcResponse> Handle(RemediationActionPreProcessRpcEvent preProcessRpcEvent, CancellationToken cancellationToken) =>
        Task.FromResult(cancellationToken.IsCancellationRequested
            ? RemediationActionPreProcessRpcResponse.CreateRemediationResponse(new OperationCanceledException(), RpcResponse.ResultType.Error, PreProcessRemediationResult.Cancelled)
            : RemediationActionPreProcessRpcResponse.CreateRemediationActionPreProcessRpcSuccessResponse());
}
