/*
 * Publishes added, updated and deleted events for a core pool. Each method takes only the pool id,
 * so subscribers receive the id and not the pool's contents.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.eventbus;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface ICorePoolEventPublisher
    {
        Task PublishCorePoolUpdatedEvent(string corePoolId, CancellationToken cancellationToken = default);
        Task PublishCorePoolAddedEvent(string corePoolId, CancellationToken cancellationToken = default);
        Task PublishCorePoolDeletedEvent(string corePoolId, CancellationToken cancellationToken = default);
    }
}
