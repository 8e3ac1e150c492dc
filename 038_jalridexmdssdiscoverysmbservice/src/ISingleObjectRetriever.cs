using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal interface ISingleObjectRetriever
{
    /// <summary>
    /// The object described by the object metadata (a serialized <see cref="ObjectInformation"/>),
    /// or null when it is gone.
    /// </summary>
    Task<SmbObject?> GetSingleObject(IGrpcDiscoveryClient client, string objectMetadata, CancellationToken cancellationToken = default);
}
