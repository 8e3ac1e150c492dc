/*
 * Picks the prefix a discovery works under, from the discovery information or else from the
 * storage settings.
 */
using jalridex.mdss.discovery.amazonsdk.service;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal static class DiscoveryInformationExtensions
{
    internal static string GetPrefix(this DiscoveryInformation discoveryInformation,
        AmazonSdkStorageMessage storageMessage)
    {
        // A directory discovery gives its directory details, an object discovery gives its raw
        // object metadata, and any other case gives the folder location or an empty string.
        return discoveryInformation switch
        {
            DirectoryDiscoveryInformation b => b.DirectoryDetails,
            ObjectDiscoveryInformation o => o.ObjectMetadata,
            _ => storageMessage.AmazonSdkSource.FolderLocation ?? string.Empty
        };
    }
}
