/*
 * Publishes a start-discovery event for one scan id, carrying its discovery information at the
 * given message priority.
 */
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdcs.job.dispatcher;

using System.Threading;

internal interface IStartDiscoveryEventPublisher
{
    Task PublishStartDiscoveryEvent(
        string scanId,
        DiscoveryInformation discoveryInformation,
        MessagePriority priority,
        CancellationToken cancellationToken = default);
}
