namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Exception thrown when an event bus message cannot be deserialized.
/// </summary>
public sealed class EventBusMessageDeserializationException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EventBusMessageDeserializationException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public EventBusMessageDeserializationException(string message)
        : base(message)
    {
    }
}
