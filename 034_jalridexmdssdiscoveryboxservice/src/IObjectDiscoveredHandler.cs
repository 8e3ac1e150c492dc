/*
 * Contract for reporting how discovery of one Box file ended. Success needs the client, the file,
 * its owning user, the scan, the folder path and the discovery type.
 */
using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface IObjectDiscoveredHandler
{
    Task HandleObjectDiscoveryFinished(IBoxClient boxClient, BoxFile discoveredObject, BoxUser user, ScanMessage scanMessage, string folderPath, ObjectDiscoveryType type, CancellationToken cancellationToken = default, string? objectId = null);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType type, string reason, CancellationToken cancellationToken = default);
}
