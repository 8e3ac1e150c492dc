/*
 * Startup hook for scan-pool handling; its cancellation token has no default value.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolService
{
    Task OnStarted(CancellationToken cancellationToken);
}
