namespace jalridex.mdss.database.common;

/// <summary>
/// Publishes one bus message, e.g. an event bus service's Publish…Event method.
/// </summary>
public delegate Task PublishEvent<in TEvent>(TEvent message, CancellationToken cancellationToken);

/// <summary>
/// Reads the stored events of one event name.
/// </summary>
public delegate Task<IEnumerable<TEventData>> GetEventsByName<TEventData>(string eventName, CancellationToken cancellationToken);
