using System.Collections.Generic;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// The defaults give a durable, shared, persistent queue whose deliveries are acknowledged after
/// the callback (the subscribers always ack, requeue or discard, which an auto-ack delivery does not allow).
/// </summary>
public class QueueOptions(
    bool durable = true,
    bool exclusive = false,
    bool autoDelete = false,
    bool autoAcknowledge = false,
   IDictionary<string, object>? arguments = null)
{
    internal bool AutoAcknowledge { get; } = autoAcknowledge;
    internal bool Durable { get; } = durable;
    internal bool Exclusive { get; } = exclusive;
    internal bool AutoDelete { get; } = autoDelete;
    internal IDictionary<string, object> Arguments { get; } = arguments ??
                                       new Dictionary<string, object>();
}

/// <summary>
/// These are per-connection temporary queues: non-durable, exclusive and deleted automatically.
/// Acknowledgement is manual by default.
/// </summary>
public sealed class FanoutSubscriberQueueOptions(
    bool autoAcknowledge = false,
    IDictionary<string, object>? arguments = null)
    : QueueOptions(
        durable: false,
        exclusive: true,
        autoDelete: true,
        autoAcknowledge: autoAcknowledge,
        arguments: arguments);

public sealed class FanoutPublisherQueueOptions(
    bool autoAcknowledge = false,
    IDictionary<string, object>? arguments = null)
    : QueueOptions(
        durable: false,
        exclusive: true,
        autoDelete: true,
        autoAcknowledge: autoAcknowledge,
        arguments: arguments);
