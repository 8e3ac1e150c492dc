/*
 * Contract for handling one event type asynchronously; the contravariant parameter lets a handler
 * of a base event type serve derived event types too.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IEventHandler<in TEvent> where TEvent : class
{
    Task Handle(TEvent eventMessage, CancellationToken cancellationToken = default);
}
