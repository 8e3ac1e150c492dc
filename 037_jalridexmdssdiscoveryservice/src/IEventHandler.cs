/*
 * Handles one event message of type TEvent, which must be a class.
 */
namespace jalridex.mdss.discovery.service
{
    /// <summary>
    /// TEvent is contravariant, so a handler for a base event type can be used where a handler for
    /// a derived type is expected.
    /// </summary>
    public interface IEventHandler<in TEvent> where TEvent : class
    {
        Task Handle(TEvent eventMessage, CancellationToken cancellationToken = default);
    }
}
