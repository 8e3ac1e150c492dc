/*
 * Picks the listing prefix for a discovery. A directory request uses its DirectoryDetails and an
 * object request uses its ObjectMetadata. Anything else, including null (the discard arm matches
 * null), uses the source's FolderLocation.
 */
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

internal static class DiscoveryInformationExtensions
{
    internal static string GetPrefix(this DiscoveryInformation discoveryInformation,
        GoogleCloudStorageMessage storageMessage)
    {
        return discoveryInformation switch
        {
            DirectoryDiscoveryInformation directoryDiscoveryInformation => directoryDiscoveryInformation
                .DirectoryDetails,
            ObjectDiscoveryInformation objectDiscoveryInformation => objectDiscoveryInformation.ObjectMetadata,
            _ => storageMessage.GoogleCloudStorageSource.FolderLocation
        };
    }
}
