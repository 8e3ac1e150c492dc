/*
 * GetSingleObject parses the stored ObjectInformation JSON, asks the agent client for the object
 * at its Path, and returns it only if it is a file. Unparsable metadata, a missing object or a
 * folder all give null.
 */
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    public async Task<SmbObject?> GetSingleObject(IGrpcDiscoveryClient client, string objectMetadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var objectInformation = JsonParser<ObjectInformation>.Deserialize(objectMetadata);
        if (objectInformation is null)
        {
            return null;
        }

        var smbObject = await client.GetObject(objectInformation.Path, cancellationToken).ConfigureAwait(false);
        return smbObject?.ObjectTypeStat == ObjectTypeStat.File ? smbObject : null;
    }
}
