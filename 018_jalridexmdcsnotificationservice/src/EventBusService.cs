/*
 * Wraps the shared event bus for the notification service. The constructor has the factory build
 * the bus with the notification prefetch setting before the base class receives the factory. Each
 * subscribe method then resolves the routing options for one kind of event and registers the
 * caller's callback for it. All but one route come from the named lookup in Events.GetOptions; the
 * post-processed object route is built in place. The test SMTP subscription is the only RPC one,
 * so its callback must return an RpcResponse.
 */
namespace jalridex.mdcs.notification.service
{
	using jalridex.mdss.remediations.service;	using jalridex.mdss.core.infrastructure;	using jalridex.mdss.eventbus.common;

    using System;
    using System.Threading;
    using System.Threading.Tasks;

	using jalridex.mdss.eventbus;

	public sealed class EventBusService : EventBusServiceBase, IEventBusService
	{
		/// <summary>
		/// This is passed to EventBusConfig as a setting name rather than as a number.
		/// </summary>
		private const string RabbitNotificationPrefetchCount = "RABBITMQ_NOTIFICATION_PREFETCH_COUNT";

		public EventBusService(IEventBusFactory eventBusFactory) : base(CreateBus(eventBusFactory, RabbitNotificationPrefetchCount))
		{
		}

		/// <summary>
		/// This runs inside the base constructor call, which cannot await, so it blocks on
		/// CreateEventBus with GetAwaiter().GetResult(). A failure while creating the bus is thrown
		/// from the constructor itself. The same factory is returned, so the base class only gets
		/// it after the bus exists.
		/// </summary>
		private static IEventBusFactory CreateBus(IEventBusFactory eventBusFactory, string prefetchCountSetting)
		{
			eventBusFactory.CreateEventBus(new EventBusConfig(prefetchCountSetting)).GetAwaiter().GetResult();
			return eventBusFactory;
		}

		public async Task SubscribeToScanCompletedEvent(Func<ReportGeneratedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
		{
			// Each subscribe method checks the token first, so a cancelled token throws
			// OperationCanceledException before the bus is touched.
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("ScanCompletedEvent");
			await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}

		public async Task SubscribeToNewUserEvent(Func<NewUserEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("NewUser");
			await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}
		
		public async Task SubscribeToUpdateUserEvent(Func<UpdatedUserEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("UpdatedUser");
			await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Unlike most of its siblings, this method and the next one require a token and have no
		/// default.
		/// </summary>
		public async Task SubscribeToResetPasswordEvent(Func<ResetPasswordEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("RequestResetPassword");
			await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}

		public async Task SubscribeToResetPasswordCompletedEvent(Func<ResetPasswordCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("ResetPasswordCompleted");
			await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}

        public async Task SubscribeToObjectPostProcessedEvent(Func<ObjectPostProcessedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // 019 (bus 009) publishes the post-processed files as FilePostProcessedEvent on this route.
            EventBusOptions options = new EventBusOptions(QueuesManagement.FilePostProcessedQueue, "post_actions_notification", "direct", "file_post_processed");
            // These options are built directly from a queue name and three literal strings instead
            // of being looked up by event name, so changing the route means editing this line.
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

		public async Task SubscribeRpcToTestSmtpEvent(Func<TestSmtpRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
		{   
			cancellationToken.ThrowIfCancellationRequested();
			EventBusOptions options = Events.GetOptions("TestSmtpConnection");
			// This uses SubscribeRpc instead of Subscribe because the callback produces an
			// RpcResponse for the caller.
			await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
		}
    }
}
