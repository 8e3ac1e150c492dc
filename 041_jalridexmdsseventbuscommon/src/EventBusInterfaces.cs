using jalridex.mdcs.common;
using RabbitMQ.Client;
using System.Collections.Concurrent;
using System.Text.Json;

namespace jalridex.mdss.eventbus.common
{
    /// <summary>
    /// Disposal is asynchronous only: the interface adds no synchronous Dispose, so callers release
    /// it with await using or DisposeAsync.
    /// </summary>
    public interface IEventBus : IAsyncDisposable
    {
        /// <summary>
        /// Publish an event to a fanout exchange
        /// </summary>
        /// <typeparam name="T">any object that inherits EventBusInternalMessage</typeparam>
        /// <param name="message">an object that inherits EventBusInternalMessage</param>
        /// <param name="options">options provide the exchange name and priority</param>
        Task Publish<T>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

        /// <summary>
        /// Subscriber can use this method to subscribe to a fanout exchange
        /// </summary>
        /// <typeparam name="T">any object that inherits EventBusInternalMessage</typeparam>
        /// <param name="options">options provide the queue name, exchange name and priority</param>
        /// <param name="callbackFunction">callback function for processing event messages</param>
        Task Subscribe<T>(EventBusOptions options, Func<T, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

        /// <summary>
        /// Publish an RPC message and wait for the response
        /// </summary>
        /// <typeparam name="TMessage">The type of message object that inherits EventBusInternalMessage</typeparam>
        /// <typeparam name="TResponse">The type of response object that inherits the RPCResponse object</typeparam>
        Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, EventBusOptions options, CancellationToken cancellationToken = default)
            where TMessage : EventBusInternalMessage where TResponse : RpcResponse, new();

        /// <summary>
        /// Subscribe RPC message and publish the returned response
        /// </summary>
        /// <typeparam name="TMessage">The type of message object that inherits EventBusInternalMessage</typeparam>
        /// <typeparam name="TResponse">The type of response object that inherits the RPCResponse object</typeparam>
        Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options, Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, CancellationToken cancellationToken = default)
            where TMessage : EventBusInternalMessage where TResponse : RpcResponse;

        /// <summary>
        /// Unlike the other members, this takes no cancellation token, so a caller cannot abort the
        /// lookup once started. Priority is part of the query, so one queue name can be asked about
        /// per MessagePriority value.
        /// </summary>
        Task<int> GetNumberOfMessagesInQueue(string queue, MessagePriority priority);

        /// <summary>
        /// Call this method to prepare the exchanges, subscriber channel, subscriber queues for a subscriber-only service
        /// </summary>
        Task InitializeSubscriberQueues(IEnumerable<EventBusOptions> queueOptions, CancellationToken cancellationToken = default);

        /// <summary>
        /// Call this method to prepare exchanges, channels and subscribe queues for a publisher and subscriber service
        /// </summary>
        Task InitializeQueues(IEnumerable<EventBusOptions> subscriberFanoutQueueOptions, IEnumerable<EventBusOptions> publisherFanoutQueueOptions, CancellationToken cancellationToken = default);
    }

    public interface IEventBusFactory
    {
        /// <summary>
        /// Returns the concrete EventBus rather than IEventBus, so callers of the factory depend on
        /// that class.
        /// </summary>
        Task<EventBus> CreateEventBus(EventBusConfig eventBusConfig, CancellationToken cancellationToken = default);

        EventBus GetEventBusInstance();

        /// <summary>
        /// Runtime tuning sits behind its own interface, so code that only adjusts consumers never
        /// sees publish or subscribe members.
        /// </summary>
        IEventBusReconfigurable GetReconfigurableInstance();
    }

    public interface IEventBusReconfigurable
    {
        /// <summary>
        /// The ushort type itself limits prefetch to 0 through 65535.
        /// </summary>
        Task UpdatePrefetchCount(ushort newPrefetchCount, CancellationToken cancellationToken = default);
        /// <summary>
        /// Set independently of the RPC consumer multiplier below.
        /// </summary>
        Task UpdateConsumerMultiplier(int newMultiplier, CancellationToken cancellationToken = default);
        Task UpdateRpcConsumerMultiplier(int newRpcMultiplier, CancellationToken cancellationToken = default);
    }

    public interface IEventBusTenantProvider
    {
        /// <summary>
        /// Read-only through this contract; callers cannot change the tenant here.
        /// </summary>
        public string TenantId { get; }
    }
}
