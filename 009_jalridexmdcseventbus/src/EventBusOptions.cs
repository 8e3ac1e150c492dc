/*
 * Immutable queue and exchange settings that EventBus reads for every declare, bind, publish and
 * consume call it makes.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.eventbus;

public sealed class EventBusOptions
{
    /// <summary>
    /// The four names throw ArgumentNullException when null. The defaults give a durable,
    /// non-exclusive, non-auto-delete queue with manual acknowledgement and no extra arguments.
    /// </summary>
    public EventBusOptions(string queueName,
        string exchange, string exchangeType, string routingKey,
        bool durable = true, bool exclusive = false,
        bool autoDelete = false, bool autoAcknowledge = false,
        IDictionary<string, object> arguments = null)
    {
        QueueName = queueName ?? throw new ArgumentNullException(nameof(queueName));
        Exchange = exchange ?? throw new ArgumentNullException(nameof(exchange));
        ExchangeType = exchangeType ?? throw new ArgumentNullException(nameof(exchangeType));
        RoutingKey = routingKey ?? throw new ArgumentNullException(nameof(routingKey));

        Durable = durable;
        Exclusive = exclusive;
        AutoDelete = autoDelete;
        AutoAcknowledge = autoAcknowledge;
        Arguments = arguments;
    }

    internal string QueueName { get; }
    internal string Exchange { get; }
    internal string ExchangeType { get; }
    internal string RoutingKey { get; }
    internal bool AutoAcknowledge { get; }
    internal bool Durable { get; }
    internal bool Exclusive { get; }
    internal bool AutoDelete { get; }
    /// <summary>
    /// Passed unchanged to the queue declare, the exchange declare and the queue bind.
    /// </summary>
    internal IDictionary<string, object> Arguments { get; }
}
