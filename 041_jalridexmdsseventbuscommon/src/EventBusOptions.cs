/*
 * Holds the exchange, queue, routing-key and RPC-timeout settings for one bus binding, with
 * factory methods for three fanout setups. RpcLongTimeout is computed once, in minutes, from
 * EnvironmentVariable.RabbitMqRpcLongTimeout. When no RPC timeout is given, it falls back to 90
 * seconds.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.eventbus.common;

public sealed class EventBusOptions
{
    public static readonly TimeSpan RpcLongTimeout = TimeSpan.FromMinutes(EnvironmentVariable.RabbitMqRpcLongTimeout);
    private static readonly TimeSpan RpcShortTimeout = TimeSpan.FromSeconds(90);

    public EventBusOptions(string queueName, string exchange, string exchangeType, string routingKey,
        QueueOptions? queueOptions = null, TimeSpan? rpcTimeout = null)
    {
        // Null arguments throw, but empty strings pass. The fanout factories rely on this for the
        // routing key, and the publisher also relies on it for the queue name.
        RoutingKey = routingKey ?? throw new ArgumentNullException(nameof(routingKey));
        QueueName = queueName ?? throw new ArgumentNullException(nameof(queueName));
        Exchange = exchange ?? throw new ArgumentNullException(nameof(exchange));
        ExchangeType = exchangeType ?? throw new ArgumentNullException(nameof(exchangeType));
        RpcTimeout = rpcTimeout ?? RpcShortTimeout;
        QueueOptions = queueOptions ?? new QueueOptions();
    }

    internal string RoutingKey { get; }
    internal string QueueName { get; }
    internal string Exchange { get; }
    internal string ExchangeType { get; }
    internal TimeSpan RpcTimeout { get; }
    internal QueueOptions QueueOptions { get; }

    /// <summary>
    /// Builds a non-durable, non-exclusive, non-auto-deleted queue with a shared name, so consumers
    /// bound to it compete for messages.
    /// </summary>
    public static EventBusOptions ForFanoutCompetingConsumer(string queueName, string exchange)
    {
        return new EventBusOptions(
            queueName: queueName,
            exchange: exchange,
            exchangeType: "fanout",
            routingKey: string.Empty,
            queueOptions: new QueueOptions(durable: false, exclusive: false, autoDelete: false)
        );
    }

    public static EventBusOptions ForFanoutPublisher(string exchange, FanoutPublisherQueueOptions options)
    {
        return new EventBusOptions(string.Empty, exchange, "fanout", string.Empty, options);
    }

    public static EventBusOptions ForFanoutSubscriber(string baseName, string exchange,
        FanoutSubscriberQueueOptions options)
    {
        // A null base name is reported as ArgumentException rather than ArgumentNullException.
        if (baseName is null || baseName.EndsWith("_queue", StringComparison.Ordinal))
            throw new ArgumentException("Base queue name must not end with '_queue' suffix; it is appended automatically.", nameof(baseName));

        // For example, baseName "orders" gives "orders_<ServiceInstance.Id>_queue". Instances with
        // different ids therefore get separate queues, and each queue receives its own copy of
        // fanout messages.
        var queueName = baseName + "_" + ServiceInstance.Id + "_queue";
        return new EventBusOptions(queueName, exchange, "fanout", string.Empty, options);
    }
}
