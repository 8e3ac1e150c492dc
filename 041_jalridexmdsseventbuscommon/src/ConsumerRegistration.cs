using jalridex.mdcs.common;
using RabbitMQ.Client;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Represents a consumer registration with all necessary information to recreate it after connection failure.
/// </summary>
internal sealed record ConsumerRegistration
{
    /// <summary>
    /// The queue name this consumer is subscribed to.
    /// </summary>
    public required string QueueName { get; init; }

    /// <summary>
    /// The priority level of the queue.
    /// </summary>
    public required MessagePriority Priority { get; init; }

    /// <summary>
    /// The event bus options used for this consumer.
    /// </summary>
    public required EventBusOptions Options { get; init; }

    /// <summary>
    /// The factory function to create the consumer callback.
    /// This captures the generic message type and callback function.
    /// </summary>
    public required Func<IChannel, CancellationToken, Task<string>> ConsumerFactory { get; init; }

    /// <summary>
    /// List of consumer tags associated with this registration.
    /// Multiple consumer tags may exist due to multiplier settings.
    /// </summary>
    public List<string> ConsumerTags { get;  } = new();
}
