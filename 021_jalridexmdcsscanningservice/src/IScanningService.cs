/*
 * Startup hook for scanning; unlike the other startup hooks, it is synchronous.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanningService
{
    void OnStarted(CancellationToken cancellationToken);
}
