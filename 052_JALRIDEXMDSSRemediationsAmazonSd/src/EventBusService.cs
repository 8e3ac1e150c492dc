/*
 * Connects the AWS SDK remediation service to the event bus. Subscribe methods bind caller
 * callbacks to queues whose names join an action prefix with ProtocolType.AwsSdk, all under the
 * shared name remediations_to_remediations_sdk. Of these, those whose callbacks return a response
 * use SubscribeRpc and the rest use Subscribe. The scan-stopped subscription instead uses fanout
 * options with a fixed queue name. Publish methods look up options by the event type's name, and
 * PublishRpc picks its options from the message's runtime type. The only state is the inherited
 * EventBus, and nothing in this class imposes an order on calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    internal const string RabbitAmazonSdkRemediationsPrefetchCount = "RABBITMQ_AMAZONSDK_REMEDIATIONS_PREFETCH_COUNT";
    /// <summary>
    /// Queue name for SubscribeToScanStoppedEvent, passed as it stands instead of being built from
    /// an action prefix and ProtocolType like the other subscription queues.
    /// </summary>
    private const string StopAmazonSdkRemediationsQueueName = "stop_amazonsdk_remediations";

    /// <summary>
    /// The EventBus member used by every method is not declared in this class, so it comes from
    /// EventBusServiceBase, which receives this factory.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory)
        : base(eventBusFactory)
    {
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws OperationCanceledException here, before any
        // options are built or Subscribe is called.
        cancellationToken.ThrowIfCancellationRequested();

        // The base name serves twice: with "_queue" appended it names the queue, and on its own it
        // is passed as the third argument, so queue and key stay paired; e.g.
        // remediation_action_start_ plus the AwsSdk value, then that plus _queue.
        var queueName = $"remediation_action_start_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        // Plain Subscribe is used because the callback returns only Task and produces no reply
        // object.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Options are looked up by the event type's simple name, so renaming
        // RemediationActionCompletedEvent changes the lookup key.
        var options = RemediationsEvents.GetOptions(nameof(RemediationActionCompletedEvent));
        await EventBus.Publish(remediationActionCompletedEvent, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Same naming scheme as the remediation start queue, with the triggered_action_start_
        // prefix.
        var queueName = $"triggered_action_start_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Keyed by type name, like the remediation completed event.
        var options = RemediationsEvents.GetOptions(nameof(TriggeredActionCompletedEvent));
        await EventBus.Publish(triggeredActionCompletedEvent, options, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Unlike the other members, this passes the token straight to Subscribe without checking
        // it first.
        var options = ScanEvents.GetScanStoppedFanoutEventOptions(StopAmazonSdkRemediationsQueueName);
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default)
        where TResponse : RpcResponse, new()
    {
        // Cancellation is checked before GetOptions, so a cancelled call never reaches the type
        // switch.
        cancellationToken.ThrowIfCancellationRequested();

        // An unsupported message type makes GetOptions throw ArgumentOutOfRangeException here, so
        // nothing is published for it.
        var options = GetOptions(message);
        return await EventBus.PublishRpc<EventBusInternalMessage, TResponse>(message, options, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var queueName = $"get_object_information_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        // SubscribeRpc is used because the callback returns a GetObjectInformationResponse for
        // each request.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var queueName = $"remediation_action_preprocess_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IEventBusService"/>
    public async Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var queueName = $"remediation_action_postprocess_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The queue prefix rollback_action_source_start_ does not repeat the method or event name,
        // so publishers must use this exact prefix to reach the handler.
        var queueName = $"rollback_action_source_start_{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The prefix comes from RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix rather
        // than a literal, so the queue name follows that constant.
        var queueName = $"{RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix}{ProtocolType.AwsSdk}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{queueName}_queue", "remediations_to_remediations_sdk", queueName);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Matching uses GetType().Name, the runtime simple name, so a subclass with another name falls
    /// to the default and throws, and a null message throws NullReferenceException.
    /// ObjectIdentityDbRpcEvent is the one type mapped to a key other than its own name,
    /// "ObjectIdentityDbRequestRpcEvent". AccountDbQueryEvent maps to the
    /// RemediationsEvents.AccountDbQuery constant.
    /// </summary>
    private static EventBusOptions GetOptions(EventBusInternalMessage message) => message.GetType().Name switch
    {
        nameof(ObjectIdentityDbRpcEvent) => RemediationsEvents.GetOptions("ObjectIdentityDbRequestRpcEvent"),
        nameof(ObjectInformationDbRpcEvent) => RemediationsEvents.GetOptions(nameof(ObjectInformationDbRpcEvent)),
        nameof(GetObjectInformationRpcEvent) => RemediationsEvents.GetOptions(nameof(GetObjectInformationRpcEvent)),
        nameof(AccountDbQueryEvent) => RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
        _ => throw new ArgumentOutOfRangeException(nameof(message))
    };
}
