/*
 * Subscribes typed callbacks to RabbitMQ queues over three channels, one per message priority, and
 * lets consumer counts and prefetch change at runtime. CreateAsync opens the channels and applies
 * the configured prefetch. Handle declares the exchange and queues once per queue name, then
 * attaches consumers to the right queue and channel. Per-priority consumer sets are recorded in a
 * registry keyed by queue and priority, holding their consumer tags and a factory that
 * ConsumerScalingHelper uses when UpdatePrefetchCount or UpdateConsumerMultiplier cancels, adds or
 * recreates consumers under a shared semaphore. Each delivery is deserialized, logged and passed
 * to the callback, then acked, requeued or discarded unless auto-ack is on.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using jalridex.mdcs.common;
using Polly;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;

namespace jalridex.mdss.eventbus.common;

public sealed class SubscribeHandler : IAsyncDisposable
{
    /// <summary>
    /// Base consumer count per priority, read by indexer in Handle, so a priority with no entry
    /// makes that lookup throw. UpdateConsumerMultiplier never replaces it, so later Handle calls
    /// keep using these counts.
    /// </summary>
    private IReadOnlyDictionary<MessagePriority, int> _priorityToConsumers;
    private ChannelConfigurationHelper _channelConfigurationHelper;
    /// <summary>
    /// One channel per priority; pattern-matched queues and dynamically named fanout queues also
    /// use the low channel.
    /// </summary>
    private IChannel _subscribeChannelLow;
    private IChannel _subscribeChannelMed;
    private IChannel _subscribeChannelHigh;
    
    // Consumer registration tracking for dynamic scaling
    private readonly ConcurrentDictionary<string, ConsumerRegistration> _consumerRegistry;
    /// <summary>
    /// Capacity one, so UpdatePrefetchCount and UpdateConsumerMultiplier never run at the same
    /// time; Handle does not take it.
    /// </summary>
    private readonly SemaphoreSlim _scalingLock;

    public SubscribeHandler(
        IReadOnlyDictionary<MessagePriority, int> priorityToConsumers,
        ChannelConfigurationHelper channelConfigurationHelper, IChannel subscribeChannelLow,
        IChannel subscribeChannelMed, IChannel subscribeChannelHigh)
    {
        _priorityToConsumers = priorityToConsumers;
        _channelConfigurationHelper = channelConfigurationHelper;

        _subscribeChannelLow = subscribeChannelLow;
        _subscribeChannelMed = subscribeChannelMed;
        _subscribeChannelHigh = subscribeChannelHigh;
        _consumerRegistry = new ConcurrentDictionary<string, ConsumerRegistration>();
        _scalingLock = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Prefetch is set with global false, so in RabbitMQ it applies to each consumer started on the
    /// channel afterwards rather than to the channel as a whole.
    /// </summary>
    internal static async Task<SubscribeHandler> CreateAsync(
        IConnection connection, EventBusConfig eventBusConfig, Dictionary<MessagePriority, int> priorityToConsumers,
        ChannelConfigurationHelper channelConfigurationHelper)
    {
        var subscribeChannelLow = await connection.CreateChannelAsync();
        var subscribeChannelMed = await connection.CreateChannelAsync();
        var subscribeChannelHigh = await connection.CreateChannelAsync();
        
        await subscribeChannelLow.BasicQosAsync(0, eventBusConfig.PrefetchCount, false);
        await subscribeChannelMed.BasicQosAsync(0, eventBusConfig.PrefetchCount, false);
        await subscribeChannelHigh.BasicQosAsync(0, eventBusConfig.PrefetchCount, false);
        
        // Add shutdown event handlers
        subscribeChannelLow.ChannelShutdownAsync += 
           (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeChannel");
        subscribeChannelMed.ChannelShutdownAsync += 
           (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeChannel");
        subscribeChannelHigh.ChannelShutdownAsync += 
           (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeChannel");
        
        return new SubscribeHandler(priorityToConsumers, channelConfigurationHelper, subscribeChannelLow,
            subscribeChannelMed, subscribeChannelHigh);
    }

    public async Task Handle<T>(
        EventBusOptions options,
        Func<T, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        // Cancellation is checked only here; once consumers start, the token is instead captured
        // by each delivery handler.
        cancellationToken.ThrowIfCancellationRequested();
        
        // Exchange and queues are declared and bound only the first time a queue name is
        // seen by the configuration helper.
        if (!_channelConfigurationHelper.IsQueueInitialized(options.QueueName)) {
            await _channelConfigurationHelper.DeclareExchangeAndQueues(options, bindQueue: true, cancellationToken);
            _channelConfigurationHelper.SetQueueInitialized(options.QueueName, true);
        }
        
        // A null, empty or whitespace queue name ends the call after declaration without starting
        // any consumer.
        if(!string.IsNullOrWhiteSpace(options.QueueName))
        {
            // Pattern-matched queues get exactly one consumer and no registry entry, so later
            // prefetch or multiplier changes neither recreate nor scale it.
            if (QueuesManagement.IsQueueNameMatching(options.QueueName) || 
                QueuesManagement.IsQueueNameMatchingWildcard(options.QueueName))
            {
                await SetupConsumer<T>(options, callbackFunction, options.QueueName, _subscribeChannelLow,
                    cancellationToken);
                return;
            }

            
            var priorities = Enum.GetValues<MessagePriority>();
            // For a fanout exchange, only priorities whose name ends the queue name are used:
            // "prices_High" gives High alone. Other exchange types use every priority, so "prices"
            // becomes "prices_Low", "prices_Medium" and "prices_High". The query is lazy and is
            // evaluated again by Any below.
            var currentPriorities = options.ExchangeType == "fanout"? priorities.Where(
                priority => options.QueueName.EndsWith(priority.ToString(), StringComparison.OrdinalIgnoreCase)
            ) : priorities;
            
            foreach (var currentPriority in currentPriorities)
            {
                var queueName = GetQueueName(options.QueueName, currentPriority);
                await BindConsumers<T>(options, callbackFunction, queueName, _priorityToConsumers[currentPriority],
                    currentPriority, cancellationToken);
            }
            
            // A fanout name with no priority suffix matched nothing above, so it falls through to
            // a single unregistered consumer.
            if (options.ExchangeType == "fanout" && !currentPriorities.Any())
            {
                //this means queue name is generated dynamically containing process id, also we don't need to check
                //if fanout makes the message on normal or RPC channel because the queue is unique for each process, we can use any channel
                await SetupConsumer<T>(options, callbackFunction, options.QueueName, _subscribeChannelLow,
                    cancellationToken);
            }
        }
        
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Appends "_" and the priority unless the name already ends with any priority name
    /// (case-insensitive): "orders" with Medium gives "orders_Medium", while "orders_low" is
    /// returned unchanged.
    /// </summary>
    private static string GetQueueName(string queueName, MessagePriority currentPriority)
    {
        var priorities = Enum.GetValues<MessagePriority>();
        return !priorities.Any(priority => queueName.EndsWith(priority.ToString(), StringComparison.OrdinalIgnoreCase)) ? $"{queueName}_{currentPriority.ToString()}":
            queueName;
    }

    private async Task BindConsumers<T>(EventBusOptions options, Func<T, CancellationToken, Task> callbackFunction,
        string queueName, int consumers, MessagePriority priority, CancellationToken cancellationToken) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscribeChannel = GetChannelFromPriority(priority);
        // GetOrAdd keeps the first registration, so a second Handle for the same queue and
        // priority adds its tags to that entry while the factory still wraps the first call's
        // callback and options.
        var registryKey = $"{queueName}_{priority}";
        
        // Register or get existing consumer registration
        var registration = _consumerRegistry.GetOrAdd(registryKey, _ => new ConsumerRegistration
        {
            QueueName = queueName,
            Priority = priority,
            Options = options,
            ConsumerFactory = async (channel, ct) => await SetupConsumer(options, callbackFunction, queueName, channel, ct)
        });
        
        // Setup initial consumers
        for (int i = 0; i < consumers; i++)
        {
            // A count of zero starts no consumers, but the empty registration stays and can be
            // scaled up later.
            var consumerTag = await SetupConsumer<T>(options, callbackFunction, queueName, subscribeChannel, cancellationToken);
            registration.ConsumerTags.Add(consumerTag);
        }
    }
    
    /// <summary>
    /// Returns the broker's consumer tag. The handler captures the subscription-time token and
    /// options, and reads AutoAcknowledge on every delivery.
    /// </summary>
    private static async Task<string> SetupConsumer<T>(EventBusOptions options, Func<T, CancellationToken, Task> callbackFunction,
        string queueName, IChannel subscribeChannel, CancellationToken cancellationToken) where T : EventBusInternalMessage
    {
        var consumer = new AsyncEventingBasicConsumer(subscribeChannel);
        consumer.ReceivedAsync += async (sender, ea) =>
        {
            if (options.QueueOptions.AutoAcknowledge)
                await ProcessAutoAcknowledged(ea, callbackFunction, cancellationToken);
            else
                await AcknowledgeMessage(ea, callbackFunction,  sender, cancellationToken);
        };
        // With AutoAcknowledge set, the broker already treats deliveries as acked, so those
        // deliveries are processed without any explicit ack, requeue or discard.
        return await subscribeChannel.BasicConsumeAsync(queueName, options.QueueOptions.AutoAcknowledge, consumer);
    }

    /// <summary>
    /// Any failure, including deserialization, is logged and swallowed; the message is not
    /// redelivered because the broker already counted it as acked.
    /// </summary>
    private static async Task ProcessAutoAcknowledged<T>(BasicDeliverEventArgs eventArgs,
        Func<T, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken)
        where T : EventBusInternalMessage
    {
        // Once the captured token is cancelled, every later delivery throws here, outside the try,
        // before the callback runs.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var message = EventBus.GetMessageFromBody<T>(eventArgs.Body.Span);
            var logInfo = message.GetLogInfo();
            Log.Information("Event " + logInfo.Template + " was received", logInfo.DataObjects);
            await callbackFunction(message, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Processing of an auto-acknowledged event failed");
        }
    }

    private static async Task AcknowledgeMessage<T>(BasicDeliverEventArgs eventArgs,
        Func<T, CancellationToken, Task> callbackFunction, object? sender, CancellationToken cancellationToken)
        where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The delivering consumer's own channel is used, because delivery tags are only valid on
        // the channel that delivered them.
        var consumer = (AsyncEventingBasicConsumer) sender;
        var subscribeRpcChannel = consumer.Channel;
        
        try
        {
            var message = EventBus.GetMessageFromBody<T>(eventArgs.Body.Span);
            var logInfo = message.GetLogInfo();
            Log.Information("Event " + logInfo.Template + " was received", logInfo.DataObjects);
            await callbackFunction(message, cancellationToken);
            
            // The single delivery is acked (multiple false) only after the callback finishes. If
            // the ack itself throws, the general catch discards the message.
            await subscribeRpcChannel.BasicAckAsync(eventArgs.DeliveryTag, false, cancellationToken);
        }
        catch (RequeueException ex)
        {
            // RequeueException is caught first so callbacks can request redelivery; every other
            // exception, including a bad body, leads to a discard.
            await ConsumerScalingHelper.RequeueEvent(ex, eventArgs, subscribeRpcChannel, "event", cancellationToken);
        }
        catch (Exception ex)
        {
            await ConsumerScalingHelper.DiscardEvent(ex, eventArgs, subscribeRpcChannel, "event", cancellationToken);
        }
    }

    /// <summary>
    /// Passed as a delegate to ConsumerScalingHelper so recreated or added consumers land on the
    /// channel matching their registration's priority.
    /// </summary>
    private IChannel GetChannelFromPriority(MessagePriority priority)
    {
        return ConsumerScalingHelper.GetChannelFromPriority(priority, _subscribeChannelLow,
            _subscribeChannelMed, _subscribeChannelHigh);
    }

    /// <summary>
    /// Updates the prefetch count across all channels.
    /// Cancels existing consumers with old prefetch and recreates with new prefetch.
    /// </summary>
    public async Task UpdatePrefetchCount(ushort newPrefetchCount, CancellationToken ct = default)
    {
        // The lock is held across both steps, so a multiplier change cannot add consumers between
        // the QoS update and the recreation.
        await _scalingLock.WaitAsync(ct);
        try
        {
            // Step 1: Update prefetch on all channels
            await _subscribeChannelLow.BasicQosAsync(0, newPrefetchCount, false, ct);
            await _subscribeChannelMed.BasicQosAsync(0, newPrefetchCount, false, ct);
            await _subscribeChannelHigh.BasicQosAsync(0, newPrefetchCount, false, ct);

            // Step 2: Cancel all existing consumers (they have old prefetch)
            // Step 3: Recreate consumers (new consumers will use updated prefetch)
            await ConsumerScalingHelper.CancelAndRecreateConsumers(
                _consumerRegistry,
                GetChannelFromPriority,
                consumerKindLabel: "",
                newPrefetchCount: newPrefetchCount,
                ct);
        }
        finally
        {
            _scalingLock.Release();
        }
    }

    /// <summary>
    ///  Updates the consumer multiplier and dynamically adjusts the number of consumers
    ///  based on the new multiplier.
    ///  This method calculates new consumer counts for each message priority level
    ///  and scales the consumers for each registered queue accordingly.
    /// </summary>
    public async Task UpdateConsumerMultiplier(int newMultiplier, CancellationToken cancellationToken = default)
    {
        // Counts scale 1:3:6 with a floor of one: multiplier 2 gives Low 2, Medium 6, High 12,
        // while 0 or a negative value gives 1 each.
        await _scalingLock.WaitAsync(cancellationToken);
        try
        {
            // Calculate new consumer counts based on multiplier
            var newPriorityToConsumers = new Dictionary<MessagePriority, int>
            {
                { MessagePriority.Low, Math.Max(1, newMultiplier) },
                { MessagePriority.Medium, Math.Max(1, newMultiplier * 3) },
                { MessagePriority.High, Math.Max(1, newMultiplier * 6) }
            };

            await ConsumerScalingHelper.ScaleConsumers(
                _consumerRegistry,
                priority => newPriorityToConsumers[priority],
                GetChannelFromPriority,
                consumerKindLabel: "",
                cancellationToken);
        }
        finally
        {
            _scalingLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Channels are disposed before the semaphore; the lock is not awaited, so a scaling call
        // still running is not waited for.
        await ConsumerScalingHelper.DisposeChannels(_subscribeChannelLow, _subscribeChannelMed, _subscribeChannelHigh);
        _scalingLock.Dispose();
    }

    /// <summary>
    /// Passed straight to the configuration helper; no consumer is attached here.
    /// </summary>
    internal Task InitializeFanoutQueue(EventBusOptions options, CancellationToken cancellationToken = default)
    {
        return _channelConfigurationHelper.InitializeFanoutQueue(options, cancellationToken);
    }
}
