/*
 * Connects the Box remediation service to the shared event bus. It builds EventBusOptions for each
 * event kind and passes callbacks or messages to the inherited EventBus. Most subscriptions use
 * queue names made from a fixed prefix joined with ProtocolType.BoxSdk; the scan-stopped
 * subscription uses a fanout with a fixed queue name instead. Completion events are published
 * under options looked up by the event type's name. Generic RPC calls get their options from the
 * message's runtime type in GetOptions. The class keeps no state of its own beyond constants and
 * what the base class holds.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// The EventBus property used by every method is inherited from EventBusServiceBase, which
    /// receives the factory passed to the constructor.
    /// </summary>
    public sealed class EventBusService : EventBusServiceBase, IEventBusService
    {
        internal const string RabbitBoxRemediationsPrefetchCount = "RABBITMQ_BOX_REMEDIATIONS_PREFETCH_COUNT";

        /// <summary>
        /// A named queue bound to the scan-stopped fanout, so this service gets its own copy of
        /// each stop event; 041 appends the "_queue" suffix.
        /// </summary>
        private const string StopBoxRemediationsQueueName = "stop_box_remediations";

        public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory)
        {
        }

        public async Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            // Checked before any options are built, so an already cancelled token throws
            // OperationCanceledException and no subscription is made.
            cancellationToken.ThrowIfCancellationRequested();

            // The routing key and queue name come from the prefix plus ProtocolType.BoxSdk;
            // changing either breaks the binding with publishers that use the same name.
            var eventPrefix = "remediation_action_start_" + ProtocolType.BoxSdk;
            // Three values are passed: the prefix plus "_queue", the
            // "remediations_to_remediations_sdk" name shared by all Box SDK subscriptions here,
            // and the bare prefix.
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            // Subscribe takes a callback that returns only Task, so nothing goes back to the
            // publisher; the SubscribeRpc calls below take callbacks that return a response.
            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The options key is the event type's name via nameof, so renaming
            // RemediationActionCompletedEvent changes the key used for publishing.
            var eventBusOptions = RemediationsEvents.GetOptions(nameof(RemediationActionCompletedEvent));

            await EventBus.Publish(remediationActionCompletedEvent, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventPrefix = "triggered_action_start_" + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventBusOptions = RemediationsEvents.GetOptions(nameof(TriggeredActionCompletedEvent));

            await EventBus.Publish(triggeredActionCompletedEvent, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            // Unlike the direct subscriptions, this one uses the scan-stopped fanout options with
            // a fixed queue name, not one built from ProtocolType.
            var eventBusOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopBoxRemediationsQueueName);

            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new()
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Options depend on the message's runtime type, not on TResponse; an unsupported
            // message type throws before anything is published.
            var eventBusOptions = GetOptions(message);

            // Callers read Result on the returned response to tell success from failure, as
            // Sanitizer and SanitizerHelper do.
            return await EventBus.PublishRpc<EventBusInternalMessage, TResponse>(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventPrefix = "get_object_information_" + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            // SubscribeRpc is used because the callback's GetObjectInformationResponse is returned
            // to the requester.
            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventPrefix = "remediation_action_preprocess_" + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var eventPrefix = "remediation_action_postprocess_" + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The queue prefix reads rollback_action_source_start_ although the event type is
            // RollbackToOriginalRpcEvent; publishers reach this handler through the queue name,
            // not the type name.
            var eventPrefix = "rollback_action_source_start_" + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Here the prefix comes from the shared
            // RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix constant, not from a
            // literal.
            var eventPrefix = RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix + ProtocolType.BoxSdk;
            var eventBusOptions = RemediationsEvents.GetDirectEventBusOptions($"{eventPrefix}_queue", "remediations_to_remediations_sdk", eventPrefix);

            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Matches on the runtime type's simple name. ObjectIdentityDbRpcEvent maps to
        /// ObjectIdentityDbRequestRpc, ObjectInformationDbRpcEvent to ObjectInformationDbRpc, and
        /// AccountDbQueryEvent to AccountDbQuery. A subclass of one of these has a different Name,
        /// so it falls to the default and throws ArgumentOutOfRangeException. A null message throws
        /// NullReferenceException at GetType.
        /// </summary>
        private static EventBusOptions GetOptions(EventBusInternalMessage message)
        {
            switch (message.GetType().Name)
            {
                case nameof(ObjectIdentityDbRpcEvent):
                    return RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc);
                case nameof(ObjectInformationDbRpcEvent):
                    return RemediationsEvents.GetOptions(RemediationsEvents.ObjectInformationDbRpc);
                case nameof(AccountDbQueryEvent):
                    return RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery);
                default:
                    throw new ArgumentOutOfRangeException(nameof(message));
            }
        }
    }
}
