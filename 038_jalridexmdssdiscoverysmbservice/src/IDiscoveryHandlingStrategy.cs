using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// What real-time polling does with one batch of listed objects.
/// </summary>
internal interface IDiscoveryHandlingStrategy
{
    Task Process(IEnumerable<SmbObject> smbObjects, SmbStorageMessage storageMessage, ScanMessage scanMessage, CancellationToken cancellationToken = default);
}
