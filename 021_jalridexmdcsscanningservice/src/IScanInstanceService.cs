/*
 * Startup hook for scan-instance handling; its cancellation token has no default value.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanInstanceService
{
    Task OnStarted(CancellationToken cancellationToken);
}
