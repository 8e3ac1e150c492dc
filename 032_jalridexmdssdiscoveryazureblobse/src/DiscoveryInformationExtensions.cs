/*
 * Derives a listing prefix: object metadata for object requests, directory details for directory
 * requests, otherwise an empty string.
 */
namespace jalridex.mdss.discovery.azureblob.service
{
    internal static class DiscoveryInformationExtensions
    {
        internal static string GetPrefix(this DiscoveryInformation discoveryInformation)
        {
            return discoveryInformation switch
            {
                ObjectDiscoveryInformation objectDiscoveryInformation => objectDiscoveryInformation.ObjectMetadata,
                DirectoryDiscoveryInformation directoryDiscoveryInformation => directoryDiscoveryInformation.DirectoryDetails,
                _ => string.Empty
            };
        }
    }
}
