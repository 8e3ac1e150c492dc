/*
 * Returns the directory details of a directory request, the object metadata of an object request,
 * and an empty string for any other DiscoveryInformation subtype.
 */
namespace jalridex.mdss.discovery.smb.service;

internal static class DiscoveryInformationExtensions
{
    internal static string GetPrefix(this DiscoveryInformation discoveryInformation)
    {
        return discoveryInformation switch
        {
            DirectoryDiscoveryInformation directoryDiscoveryInformation => directoryDiscoveryInformation.DirectoryDetails,
            ObjectDiscoveryInformation objectDiscoveryInformation => objectDiscoveryInformation.ObjectMetadata,
            _ => string.Empty
        };
    }
}
