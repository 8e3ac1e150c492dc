using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal interface IObjectsRetriever
{
    /// <summary>
    /// The files of the requested folder with its subfolders (paths relative to the share path),
    /// batch by batch.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<SmbObject> SmbObjects, IEnumerable<string> SubFolders)> GetObjects(IGrpcDiscoveryClient client, DiscoveryInformation discoveryInformation, CancellationToken cancellationToken = default);
}
