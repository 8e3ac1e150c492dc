/*
 * Serves RPC requests: each delivery is deserialized, passed to a callback that returns a
 * response, and the response is published to the request's ReplyTo queue with its CorrelationId
 * before the request is acked. Three priority channels are created with prefetch fixed at one, and
 * consumer counts are the base per-priority counts multiplied by RpcConsumerMultiplier. Every
 * consumer set, including those for pattern-matched queues, is recorded in a registry with keys
 * ending in "_rpc", which UpdateRpcConsumerMultiplier rescales under its own semaphore. Ack is
 * always manual, so failed requests are requeued or discarded.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using jalridex.mdcs.common;
using Polly;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;

namespace jalridex.mdss.eventbus.common;

public sealed class SubscribeRpcHandler : IAsyncDisposable
{
    private IReadOnlyDictionary<MessagePriority, int> _priorityToConsumers;
    /// <summary>
    /// Read at call time: RpcConsumerMultiplier in Handle and ConsumerMultiplier in
    /// GetBaseConsumersForPriority.
    /// </summary>
    private EventBusConfig _eventBusConfig;
    private ChannelConfigurationHelper _channelConfigurationHelper;
    private IChannel _subscribeRpcChannelLow;
    private IChannel _subscribeRpcChannelMed;
    private IChannel _subscribeRpcChannelHigh;
    
    // RPC Consumer registration tracking for dynamic scaling
    private readonly ConcurrentDictionary<string, ConsumerRegistration> _rpcConsumerRegistry;
    /// <summary>
    /// Taken only by UpdateRpcConsumerMultiplier; it is separate from the event handler's lock.
    /// </summary>
    private readonly SemaphoreSlim _rpcScalingLock;

    public SubscribeRpcHandler(
        IReadOnlyDictionary<MessagePriority, int> priorityToConsumers,
        EventBusConfig eventBusConfig,
        ChannelConfigurationHelper channelConfigurationHelper, IChannel subscribeRpcChannelLow,
        IChannel subscribeRpcChannelMed, IChannel subscribeRpcChannelHigh)
    {
        _priorityToConsumers = priorityToConsumers;
        _eventBusConfig = eventBusConfig;
        _channelConfigurationHelper = channelConfigurationHelper;
        _subscribeRpcChannelLow = subscribeRpcChannelLow;
        _subscribeRpcChannelMed = subscribeRpcChannelMed;
        _subscribeRpcChannelHigh = subscribeRpcChannelHigh;
        _rpcConsumerRegistry = new ConcurrentDictionary<string, ConsumerRegistration>();
        _rpcScalingLock = new SemaphoreSlim(1, 1);
    }

    internal static async Task<SubscribeRpcHandler> CreateAsync(IConnection connection,
        EventBusConfig eventBusConfig, Dictionary<MessagePriority, int> priorityToConsumers,
        ChannelConfigurationHelper channelConfigurationHelper)
    {
        var subscribeRpcChannelLow = await connection.CreateChannelAsync();
        var subscribeRpcChannelMed = await connection.CreateChannelAsync();
        var subscribeRpcChannelHigh = await connection.CreateChannelAsync();

        // Prefetch is one regardless of configuration, so each consumer holds at most one unacked
        // request at a time.
        await subscribeRpcChannelLow.BasicQosAsync(0, 1, false);
        subscribeRpcChannelLow.ChannelShutdownAsync += 
            (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeRpcChannel");
            
        await subscribeRpcChannelMed.BasicQosAsync(0, 1, false);
        subscribeRpcChannelMed.ChannelShutdownAsync += 
            (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeRpcChannel");
            
        await subscribeRpcChannelHigh.BasicQosAsync(0, 1, false);
        subscribeRpcChannelHigh.ChannelShutdownAsync += 
            (sender, e) => ConsumerScalingHelper.OnChannelShutdown(sender, e, "subscribeRpcChannel");
            
        return new SubscribeRpcHandler(priorityToConsumers, eventBusConfig, channelConfigurationHelper, subscribeRpcChannelLow,
            subscribeRpcChannelMed, subscribeRpcChannelHigh);
    }

    public async Task Handle<TMessage, TResponse>(
        EventBusOptions options,
        Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        if (!_channelConfigurationHelper.IsQueueInitialized(options.QueueName)) {
            await _channelConfigurationHelper.DeclareExchangeAndQueues(options, bindQueue: true, cancellationToken);
            _channelConfigurationHelper.SetQueueInitialized(options.QueueName, true);
        }
        
        if(!string.IsNullOrWhiteSpace(options.QueueName))
        {
            if (QueuesManagement.IsQueueNameMatching(options.QueueName) || 
                QueuesManagement.IsQueueNameMatchingWildcard(options.QueueName))
            {
                // Low's base count times the RPC multiplier: a base of 1 and a multiplier of 4
                // start four consumers on the low channel.
                var consumerCount = _priorityToConsumers[MessagePriority.Low] * _eventBusConfig.RpcConsumerMultiplier;
                // Uses the same key scheme as BindConsumersRpc, so these consumers are rescaled
                // with the Low priority.
                var registryKey = $"{options.QueueName}_{MessagePriority.Low}_rpc";
                
                var registration = _rpcConsumerRegistry.GetOrAdd(registryKey, _ => new ConsumerRegistration
                {
                    QueueName = options.QueueName,
                    Priority = MessagePriority.Low,
                    Options = options,
                    ConsumerFactory = async (channel, ct) => await SetupConsumerRpc(options, callbackFunction, options.QueueName, channel, ct)
                });
                
                for (int i = 0; i < consumerCount; i++)
                {
                    var consumerTag = await SetupConsumerRpc<TMessage, TResponse>(options, callbackFunction, options.QueueName, _subscribeRpcChannelLow,
                        cancellationToken);
                    registration.ConsumerTags.Add(consumerTag);
                }
                return;
            }

            
            // Every priority is used and the suffix is always appended, with no check for an
            // existing suffix and no fanout branch: "calc" gives "calc_Low", "calc_Medium" and
            // "calc_High".
            foreach (MessagePriority currentPriority in  Enum.GetValues(typeof(MessagePriority)))
            {
                await BindConsumersRpc<TMessage, TResponse>(options, callbackFunction, $"{options.QueueName}_{currentPriority}",
                    _priorityToConsumers[currentPriority], currentPriority, cancellationToken);
            }
        }
        
        await Task.CompletedTask;
    }

    private async Task BindConsumersRpc<TMessage, TResponse>(EventBusOptions options,
        Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, string queueName, int consumers,
        MessagePriority priority, CancellationToken cancellationToken)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscribeRpcChannel = GetChannelFromPriority(priority);
        // GetOrAdd keeps the first registration, so repeated Handle calls for one queue and
        // priority add tags to it while its factory keeps the first callback.
        var registryKey = $"{queueName}_{priority}_rpc";
        
        var registration = _rpcConsumerRegistry.GetOrAdd(registryKey, _ => new ConsumerRegistration
        {
            QueueName = queueName,
            Priority = priority,
            Options = options,
            ConsumerFactory = async (channel, ct) => await SetupConsumerRpc(options, callbackFunction, queueName, channel, ct)
        });
        
        // Read per call: 3 base consumers with a multiplier of 2 start six consumers on that
        // priority's channel.
        var consumerRpcMultiplier = _eventBusConfig.RpcConsumerMultiplier;
        for (int i = 0; i < consumers * consumerRpcMultiplier; i++)
        {
            var consumerTag = await SetupConsumerRpc<TMessage, TResponse>(options, callbackFunction, queueName, subscribeRpcChannel,
                cancellationToken);
            registration.ConsumerTags.Add(consumerTag);
        }
    }

    private static async Task<string> SetupConsumerRpc<TMessage, TResponse>(EventBusOptions options,
        Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, string queueName, IChannel subscribeRpcChannel,
        CancellationToken cancellationToken)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        var consumer = new AsyncEventingBasicConsumer(subscribeRpcChannel);
        consumer.ReceivedAsync += async (sender, ea) => await AcknowledgeMessageRpc(ea, callbackFunction,  sender, cancellationToken);
        // Manual ack is required because the reply has to be published before the request is
        // acknowledged.
        return await subscribeRpcChannel.BasicConsumeAsync(queueName, autoAck: false, consumer);
    }

    private static async Task AcknowledgeMessageRpc<TMessage, TResponse>(BasicDeliverEventArgs eventArgs,
        Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, object? sender, CancellationToken cancellationToken)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        // The delivering consumer's channel is used for both the reply and the ack, since delivery
        // tags are only valid there.
        var consumer = (AsyncEventingBasicConsumer) sender;
        var subscribeRpcChannel = consumer.Channel;
                
        try
        {
            var message = EventBus.GetMessageFromBody<TMessage>(eventArgs.Body.Span);
            var logInfo = message.GetLogInfo();
            Log.Information("RpcEvent request " + logInfo.Template + " was received", logInfo.DataObjects);
            // The callback runs before ReplyTo is checked, so a request with no ReplyTo still runs
            // its side effects before being discarded.
            var response = await callbackFunction(message, cancellationToken);
                
            var properties = eventArgs.BasicProperties;
            // The reply carries only the CorrelationId, which the caller uses to match it to its
            // request.
            var replyProps = new BasicProperties
            {
                CorrelationId = properties.CorrelationId
            };
            // The default exchange routes by queue name, so ReplyTo names the caller's reply queue
            // directly. A null ReplyTo throws InvalidOperationException, which the general catch
            // turns into a discard.
            await subscribeRpcChannel.BasicPublishAsync(
                exchange: ""
                , routingKey: properties.ReplyTo ?? throw new InvalidOperationException("Received null RPC response reply key.")
                , mandatory: false
                , basicProperties: replyProps
                , body: EventBus.GetBodyFromMessage(response)
                , cancellationToken: cancellationToken);
                
            // The ack comes after the publish, so a failed publish leaves the request unacked
            // until the catch discards it.
            await subscribeRpcChannel.BasicAckAsync(eventArgs.DeliveryTag, false, cancellationToken);
        }
        catch (RequeueException ex)
        {
            // RequeueException asks for redelivery; anything else, including a bad body or a
            // failed publish, is discarded.
            await ConsumerScalingHelper.RequeueEvent(ex, eventArgs, subscribeRpcChannel, "rpcEvent", cancellationToken);
        }
        catch (Exception ex)
        {
            await ConsumerScalingHelper.DiscardEvent(ex, eventArgs, subscribeRpcChannel, "rpcEvent", cancellationToken);
        }
    }

    private IChannel GetChannelFromPriority(MessagePriority priority)
    {
        return ConsumerScalingHelper.GetChannelFromPriority(priority, _subscribeRpcChannelLow,
            _subscribeRpcChannelMed, _subscribeRpcChannelHigh);
    }

    /// <summary>
    /// Gets the base consumer count for a given priority level (before RPC multiplier is applied).
    /// </summary>
    private int GetBaseConsumersForPriority(MessagePriority priority)
    {
        // Counts are recomputed from ConsumerMultiplier in a 1:3:6 ratio with no floor, rather
        // than read from the stored counts. A priority outside the three named ones gets the Low
        // count.
        return priority switch
        {
            MessagePriority.Low => _eventBusConfig.ConsumerMultiplier,
            MessagePriority.Medium => _eventBusConfig.ConsumerMultiplier * 3,
            MessagePriority.High => _eventBusConfig.ConsumerMultiplier * 6,
            _ => _eventBusConfig.ConsumerMultiplier
        };
    }

    /// <summary>
    /// Dynamically updates the RPC consumer multiplier.
    /// Re-scales RPC consumer count based on new multiplier (base_consumers * new_rpc_multiplier).
    /// </summary>
    public async Task UpdateRpcConsumerMultiplier(int newRpcMultiplier, CancellationToken cancellationToken = default)
    {
        await _rpcScalingLock.WaitAsync(cancellationToken);
        try
        {
            // The target is base times the new multiplier: ConsumerMultiplier 2 and multiplier 3
            // give Low 6, Medium 18, High 36. The new value is not saved into the config, so later
            // Handle calls still use the configured RpcConsumerMultiplier.
            await ConsumerScalingHelper.ScaleConsumers(
                _rpcConsumerRegistry,
                priority => GetBaseConsumersForPriority(priority) * newRpcMultiplier,
                GetChannelFromPriority,
                consumerKindLabel: "RPC",
                cancellationToken);
        }
        finally
        {
            _rpcScalingLock.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The semaphore is disposed after the channels without being awaited, so a rescale still
        // running is not waited for.
        await ConsumerScalingHelper.DisposeChannels(_subscribeRpcChannelLow, _subscribeRpcChannelMed,
            _subscribeRpcChannelHigh);
        _rpcScalingLock.Dispose();
    }
}
