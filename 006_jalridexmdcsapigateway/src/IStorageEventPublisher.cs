/*
 * Declares asynchronous publishing of storage added and deleted events, keyed by storage id;
 * unlike the auditors, callers must pass a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageEventPublisher
  {
    Task PublishStorageAddedEvent(string storageId, CancellationToken cancellationToken);

    Task PublishStorageDeletedEvent(string storageId, CancellationToken cancellationToken);
  }
}
