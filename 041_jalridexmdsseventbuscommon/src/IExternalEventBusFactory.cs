namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Factory that opens a new connection on every CreateEventBus call, registered apart from the
/// shared IEventBusFactory.
/// </summary>
public interface IExternalEventBusFactory : IEventBusFactory;
