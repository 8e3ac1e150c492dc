using System;
using System.Threading.Tasks;

namespace jalridex.mdss.eventbus.common;
public abstract class EventBusServiceBase : IAsyncDisposable
{
    protected EventBusServiceBase(IEventBusFactory eventBusFactory)
    {
        // The factory's CreateEventBus must have finished first, or this constructor throws
        // InvalidOperationException.
        EventBus = eventBusFactory.GetEventBusInstance();
    }

    protected IEventBus EventBus { get; }

    public async ValueTask DisposeAsync()
    {
        // Disposing one service disposes the bus it shares with every other service created from
        // the same factory.
        await EventBus.DisposeAsync();
        GC.SuppressFinalize(this);
    }
}
