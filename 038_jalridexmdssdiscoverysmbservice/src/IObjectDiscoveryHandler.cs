/*
 * Contract for passing one SMB object into discovery with its discovery type and optional object
 * id. It also covers reporting a failed discovery with its failure type and reason.
 */
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal interface IObjectDiscoveryHandler
{
    Task HandleDiscoveredObject(SmbObject discoveredObject, SmbStorageMessage storageMessage, ScanMessage scanMessage, ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null);

    Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default);
}
