/*
 * Handles a hub event asynchronously and returns a resulting HubEvent.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IHubEventHandler
    {
        Task<HubEvent> Handle(CancellationToken cancellationToken = default);
    }
}
