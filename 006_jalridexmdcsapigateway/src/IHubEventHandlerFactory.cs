/*
 * Creates the handler suited to a given HubEvent.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IHubEventHandlerFactory
    {
        IHubEventHandler CreateHubEventHandler(HubEvent hubEvent);
    }
}
