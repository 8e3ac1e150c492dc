/*
 * Runs a message bus over one RabbitMQ connection. CreateAsync opens an internal channel, computes
 * how many consumers each priority gets, and builds four handlers: publish, subscribe, and their
 * request-reply forms. The public messaging methods pass straight through to those handlers.
 * Messages travel as UTF-8 JSON produced and read by the two static helpers. Runtime settings are
 * clamped, written into the shared config, then pushed to the matching handler. Any shutdown of
 * the connection logs the event, disposes everything and ends the process.
 */
using System.Text;
using jalridex.mdcs.common;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using Serilog;

namespace jalridex.mdss.eventbus.common;

public sealed class EventBus : IEventBus, IEventBusReconfigurable
{
    /// <summary>
    /// Consumer counts for Medium and High are Low's count times these factors; for example, a
    /// ConsumerMultiplier of 2 gives Low 2, Medium 6 and High 12 consumers.
    /// </summary>
    private const int MediumPriorityMultiplier = 3;
    private const int HighPriorityMultiplier = 6;

    private readonly IConnection _connection;
    /// <summary>
    /// Each of the four ChannelConfigurationHelper instances made in CreateAsync wraps this one
    /// channel, and DisposeAsync closes it before the handlers.
    /// </summary>
    private readonly IChannel _internalChannel;
    /// <summary>
    /// Holds one slot, so only one GetNumberOfMessagesInQueue call runs at a time; no other method
    /// waits on it.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreInternalChannel = new(1, 1);
    /// <summary>
    /// The Update methods write their clamped values into this object as well as passing them to
    /// the handlers.
    /// </summary>
    private readonly EventBusConfig _eventBusConfig;
    private readonly SubscribeHandler _subscribeHandler;
    private readonly PublishHandler _publishHandler;
    private readonly SubscribeRpcHandler _subscribeRpcHandler;
    private readonly PublishRpcHandler _publishRpcHandler;


    private EventBus(IConnection connection, EventBusConfig eventBusConfig, IChannel internalChannel, SubscribeHandler subscribeHandler, PublishHandler publishHandler, SubscribeRpcHandler subscribeRpcHandler, PublishRpcHandler publishRpcHandler)
    {
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        // DisposeAsync detaches this handler before it closes the connection, so the bus's own
        // close does not call it again and exit the process.
        _connection.ConnectionShutdownAsync += Connection_ConnectionShutdownAsync;
        _internalChannel = internalChannel;
        _eventBusConfig = eventBusConfig;
        _subscribeHandler = subscribeHandler;
        _publishHandler = publishHandler;
        _subscribeRpcHandler = subscribeRpcHandler;
        _publishRpcHandler = publishRpcHandler;
        Log.Information("({LibraryName}) RabbitMq Prefetch: {PrefetchCount}", LoggerName.EventBus, eventBusConfig.PrefetchCount);
    }

    public IConnection Connection => _connection;

    /// <summary>
    /// The constructor is private because channel and handler setup are asynchronous, so every
    /// instance is built here. Each handler gets its own helper object, but all of them share the
    /// same internal channel.
    /// </summary>
    internal static async Task<EventBus> CreateAsync(IConnection connection, EventBusConfig eventBusConfig)
    {
        var internalChannel = await connection.CreateChannelAsync();

        // This table is computed once from the multiplier at creation. UpdateConsumerMultiplier
        // hands its new value to the subscribe handler but does not rebuild this dictionary.
        var priorityToConsumersMap = new Dictionary<MessagePriority, int>
        {
            { MessagePriority.Low, eventBusConfig.ConsumerMultiplier },
            { MessagePriority.Medium, eventBusConfig.ConsumerMultiplier * MediumPriorityMultiplier },
            { MessagePriority.High, eventBusConfig.ConsumerMultiplier * HighPriorityMultiplier }
        };

        var subscribeHandler = await SubscribeHandler.CreateAsync(connection, eventBusConfig, priorityToConsumersMap, new ChannelConfigurationHelper(connection, internalChannel));
        var publishHandler = await PublishHandler.CreateAsync(connection, new ChannelConfigurationHelper(connection, internalChannel));
        var subscribeRpcHandler = await SubscribeRpcHandler.CreateAsync(connection, eventBusConfig, priorityToConsumersMap, new ChannelConfigurationHelper(connection, internalChannel));
        var publishRpcHandler = await PublishRpcHandler.CreateAsync(connection, new ChannelConfigurationHelper(connection, internalChannel));

        return new EventBus(connection, eventBusConfig, internalChannel, subscribeHandler, publishHandler, subscribeRpcHandler, publishRpcHandler);
    }

    /// <summary>
    /// Serializes with the shared Newtonsoft settings and returns UTF-8 bytes. If the serializer
    /// returns null, this throws EventBusMessageDeserializationException instead of sending an
    /// empty body.
    /// </summary>
    internal static ReadOnlyMemory<byte> GetBodyFromMessage<T>(T message)
    {
        var serializedMessage = JsonParser<T>.Serialize(message, JsonElementNewtonsoftConverter.Settings) ?? throw new EventBusMessageDeserializationException($"Message of type {typeof(T)} failed to be serialized");
        return Encoding.UTF8.GetBytes(serializedMessage);
    }

    /// <summary>
    /// Reverses GetBodyFromMessage by decoding the bytes as UTF-8 text and parsing it as JSON. If
    /// parsing gives null, the raw text is logged at debug level before the exception is thrown.
    /// </summary>
    internal static T GetMessageFromBody<T>(ReadOnlySpan<byte> body) where T : class
    {
        var bodyString = Encoding.UTF8.GetString(body);
        var deserializedMessage = JsonParser<T>.Deserialize(bodyString, JsonElementNewtonsoftConverter.Settings);
        if (deserializedMessage != null)
        {
            return deserializedMessage;
        }

        Log.Debug("Message of type {MessageType} failed to deserialize {Content}", typeof(T), bodyString);
        throw new EventBusMessageDeserializationException($"Message of type {typeof(T)} failed to be deserialized");
    }

    /// <summary>
    /// Runs on every shutdown of the connection, whether the broker or the network caused it. It
    /// disposes all channels and handlers, then exits with the ConnectionError code, so the process
    /// does not recover on its own.
    /// </summary>
    private async Task Connection_ConnectionShutdownAsync(object sender, RabbitMQ.Client.Events.ShutdownEventArgs e)
    {
        Log.Fatal(e.Exception, "({LibraryName}) RabbitMq connection has been shutdown (ReplyCode: {ReplyCode}, ReplyText: {ReplyText}).", LoggerName.EventBus, e.ReplyCode, e.ReplyText);
        await DisposeAsync();
        Environment.Exit((int)ExitCode.ConnectionError);
    }

    /// <summary>
    /// This method and the three after it hold no logic; serialization, queue declaration and reply
    /// handling all happen in the matching handler.
    /// </summary>
    public async Task<TResponse> PublishRpc<T, TResponse>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        return await _publishRpcHandler.Handle<T, TResponse>(message, options, cancellationToken);
    }

    public async Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options, Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage where TResponse : RpcResponse
    {
        await _subscribeRpcHandler.Handle(options, callbackFunction, cancellationToken);
    }

    public async Task Publish<T>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        await _publishHandler.Handle(message, options, cancellationToken);
    }

    public async Task Subscribe<T>(EventBusOptions options, Func<T, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        await _subscribeHandler.Handle(options, callbackFunction, cancellationToken);
    }

    public async Task InitializeSubscriberQueues(IEnumerable<EventBusOptions> queueOptions, CancellationToken cancellationToken = default)
    {
        // Queues are declared one at a time, in the order given. If one fails, the loop stops, and
        // the queues declared before it stay declared.
        foreach (var queueOption in queueOptions)
        {
            await _subscribeHandler.InitializeFanoutQueue(queueOption, cancellationToken);
        }
    }

    public async Task InitializeQueues(IEnumerable<EventBusOptions> subscriberFanoutQueueOptions, IEnumerable<EventBusOptions> publisherFanoutQueueOptions, CancellationToken cancellationToken = default)
    {
        // Subscriber fanout queues are declared first, then publisher ones, each through its own
        // handler.
        foreach (var queueOption in subscriberFanoutQueueOptions)
        {
            await _subscribeHandler.InitializeFanoutQueue(queueOption, cancellationToken);
        }

        foreach (var publisherFanoutQueueOption in publisherFanoutQueueOptions)
        {
            await _publishHandler.InitializeFanoutQueue(publisherFanoutQueueOption, cancellationToken);
        }
    }

    public async Task<int> GetNumberOfMessagesInQueue(string queue, MessagePriority priority)
    {
        // Depth queries take turns, each on a channel of its own, because the broker's refusal for
        // a missing queue closes the channel it runs on.
        await _semaphoreInternalChannel.WaitAsync();

        try
        {
            // The `await using` disposes the channel when the try block ends, which is before the
            // finally releases the semaphore.
            await using var channel = await _connection.CreateChannelAsync();
            // The broker queue name joins the name and the priority with an underscore; for
            // example, "orders" with High becomes "orders_High". The broker returns the count as
            // unsigned, and it is cast to int here.
            var result = await channel.MessageCountAsync($"{queue}_{priority}");
            return (int)result;
        }
        catch (OperationInterruptedException exception) when (exception.ShutdownReason?.ReplyCode == 404)
        {
            Log.Error(exception, "There was a problem retrieving the number of messages in queue: {QueueName}", queue);
        }
        finally
        {
            _semaphoreInternalChannel.Release();
        }

        // This is reached only for a queue that does not exist, which holds no messages; any other
        // failure reaches the caller instead of passing for an empty queue.
        return 0;
    }

    public async Task UpdatePrefetchCount(ushort newPrefetchCount, CancellationToken cancellationToken = default)
    {
        // Limits the value to between 1 and 400; for example, 0 becomes 1 and 500 becomes 400,
        // each with a warning.
        var clamped = Math.Clamp(newPrefetchCount, (ushort)1, (ushort)400);
        if (clamped != newPrefetchCount)
        {
            Log.Warning("({LibraryName}) Requested prefetch {Requested} clamped to {Clamped}", LoggerName.EventBus, newPrefetchCount, clamped);
        }

        // The config is changed before the handler runs, so if the handler throws, the config
        // already holds the new value.
        _eventBusConfig.PrefetchCount = clamped;
        await _subscribeHandler.UpdatePrefetchCount(clamped, cancellationToken);

        Log.Information("({LibraryName}) Prefetch updated to {PrefetchCount}", LoggerName.EventBus, clamped);
    }

    public async Task UpdateRpcConsumerMultiplier(int newRpcMultiplier, CancellationToken cancellationToken = default)
    {
        // Limits the value to between 1 and 50. Like the prefetch update, it stores the value in
        // the config first and then applies it through the RPC subscribe handler.
        var clamped = Math.Clamp(newRpcMultiplier, 1, 50);
        if (clamped != newRpcMultiplier)
        {
            Log.Warning("({LibraryName}) Requested RPC consumer multiplier {Requested} clamped to {Clamped}", LoggerName.EventBus, newRpcMultiplier, clamped);
        }

        _eventBusConfig.RpcConsumerMultiplier = clamped;
        await _subscribeRpcHandler.UpdateRpcConsumerMultiplier(clamped, cancellationToken);

        Log.Information("({LibraryName}) RPC consumer multiplier updated to {Multiplier}", LoggerName.EventBus, clamped);
    }

    public async Task UpdateConsumerMultiplier(int newMultiplier, CancellationToken cancellationToken = default)
    {
        // Limits the value to between 1 and 10. The subscribe handler receives only the base
        // multiplier; the priority factors above scale it per queue.
        var clamped = Math.Clamp(newMultiplier, 1, 10);
        if (clamped != newMultiplier)
        {
            Log.Warning("({LibraryName}) Requested consumer multiplier {Requested} clamped to {Clamped}", LoggerName.EventBus, newMultiplier, clamped);
        }

        _eventBusConfig.ConsumerMultiplier = clamped;
        await _subscribeHandler.UpdateConsumerMultiplier(clamped, cancellationToken);

        Log.Information("({LibraryName}) Consumer multiplier updated to {Multiplier}", LoggerName.EventBus, clamped);
    }
    /// <summary>
    /// Closes in a set order: the internal channel first, then the four handlers, then it detaches
    /// the shutdown handler, and finally it closes and disposes the connection. The shutdown
    /// handler also calls this method before exiting.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _internalChannel.CloseAsync();
        await _internalChannel.DisposeAsync();

        await _subscribeHandler.DisposeAsync();
        await _publishHandler.DisposeAsync();
        await _subscribeRpcHandler.DisposeAsync();
        await _publishRpcHandler.DisposeAsync();

        _connection.ConnectionShutdownAsync -= Connection_ConnectionShutdownAsync;
        await _connection.CloseAsync();
        await _connection.DisposeAsync();

    }
}
