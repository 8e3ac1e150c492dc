/*
 * Publishes event bus messages and subscribes to one completion event, choosing the bus options
 * for each message from its runtime type. Publish and PublishRpc share the same lookup: the
 * message's class name is mapped to an options key, and Events.GetOptions turns that key into
 * options. The base class's EventBus then sends the message. PublishRpc additionally awaits a
 * reply of the requested RpcResponse type.
 */
using System;

using jalridex.mdcs.common;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

public sealed class EventBusService: EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// The prefetch count setting name is handed to the base class unchanged, and the base class
    /// decides how it is read.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, "RABBITMQ_GATEWAY_PREFETCH_COUNT")
    {
    }
    
    public async Task Publish(EventBusInternalMessage message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var options = Events.GetOptions(GetTypeOfOption(message));
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// The reply is returned exactly as received, with no check of its Result here, so callers must
    /// inspect it.
    /// </summary>
    public async Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse: RpcResponse, new()
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var options = Events.GetOptions(GetTypeOfOption(message));
        var rpcResult = await EventBus.PublishRpc<TResponse>(message, options, cancellationToken).ConfigureAwait(false);
        return rpcResult;
    }
    
    public async Task SubscribeToRevertEncryptedFileCompleteEvent(Func<RevertEncryptedFileCompleteEvent, CancellationToken, Task> callBackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // The subscription uses a fixed options key rather than the type mapping, because there is
        // no message instance to inspect.
        var options = Events.GetOptions("RevertEncryptedFileComplete");
        await EventBus.Subscribe(options, callBackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Matching is on the simple class name, without its namespace. A StorageAddedEvent yields
    /// "StorageAdded", while TestSmtpRpcEvent yields "TestSmtpConnection", so the keys do not
    /// follow a single naming rule. A subclass with its own name, or any type not listed, throws
    /// ArgumentOutOfRangeException. A new message type therefore needs a case here before it can be
    /// published.
    /// </summary>
    static private string GetTypeOfOption(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(StartDiscoveryEvent) => "StartDiscoveryEvent",
            nameof(DiscoveryStoppedEvent) => "DiscoveryStoppedEvent",
            nameof(ScanStoppedEvent) => "ScanStoppedEvent",
            nameof(StartSingleFileDiscoveryEvent) => "StartSingleFileDiscovery",
            nameof(AddNewScanScheduleEvent) => "AddNewScanSchedule",
            nameof(RemoveScansFromSchedulerEvent) => "RemoveScansFromScheduler",
            nameof(NewUserEvent) => "NewUser",
            nameof(StorageAddedEvent) => "StorageAdded",
            nameof(CorePoolUpdatedEvent) => "CorePoolUpdated",
            nameof(StorageDeletedEvent) => "StorageDeleted",
            nameof(VerifySecurityChecklistRpcEvent) => "VerifySecurityChecklist",
            nameof(UpdateSecurityChecklistActivationRpcEvent) => "UpdateSecurityChecklistActivation",
            nameof(EnableAllSecurityChecklistItemsRpcEvent) => "EnableAllSecurityChecklistItems",
            nameof(RetrieveLogsRpcEvent) => "RetrieveLogs",
            nameof(ResetPasswordEvent) => "RequestResetPassword ",
            nameof(ResetPasswordCompletedEvent) => "ResetPasswordCompleted",
            nameof(UpdatedUserEvent) => "UpdatedUser",
            nameof(ModifyExternalLoggerRpcEvent) => "ModifyExternalLogger",
            nameof(RetrieveExternalLoggersRpcEvent) => "RetrieveExternalLoggers",
            nameof(TestSmtpRpcEvent) => "TestSmtpConnection",
            nameof(WebHookDiscoveryObjectEvent) => "WebHookDiscoveryObject",
            nameof(GenerateEventBridgeTerraformScriptRpcEvent) => "GenerateTerraformScript",
            nameof(RunEventBridgeTerraformScriptEvent) => "RunTerraformScript",
            nameof(CleanEventBridgeTerraformEnvEvent) => "CleanTerraformEnvironment",
            nameof(RetrieveTerraformScriptRpcEvent) => "GetTerraformScript",
            nameof(RevertEncryptedFileStartEvent) => "RevertEncryptedFileStart",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
