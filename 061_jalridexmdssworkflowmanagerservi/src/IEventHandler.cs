/*
 * Two handler contracts: one for events handled without a reply, and one whose Handle returns a
 * TResponse for the event.
 */
namespace jalridex.mdss.workflowmanager.service;

public interface IEventHandler<in TEvent> where TEvent : class
{
    Task Handle(TEvent eventMessage, CancellationToken cancellationToken = default);
}

public interface IEventHandler<in TEvent, TResponse> where TEvent : class
{
    Task<TResponse> Handle(TEvent eventMessage, CancellationToken cancellationToken = default);
}
