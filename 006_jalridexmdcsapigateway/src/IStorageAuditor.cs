/*
 * Declares asynchronous audit hooks for adding, updating and deleting a storage, and for a scan
 * configuration status change; each takes the result object and an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface IStorageAuditor
  {
    Task LogAddStorage(AddStorageCommandResponse result, CancellationToken cancellationToken = default);

    Task LogUpdateStorage(UpdateStorageCommandResponse result, CancellationToken cancellationToken = default);

    Task LogDeleteStorage(DeleteStorageCommandResponse result, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other hooks, this one takes a DTO rather than a command response.
    /// </summary>
    Task LogScanConfigStatus(UpdateScanConfigDto result, CancellationToken cancellationToken = default);
  }
}
