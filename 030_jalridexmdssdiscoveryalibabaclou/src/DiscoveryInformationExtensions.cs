/*
 * Chooses the key prefix a discovery lists under. Directory requests use their directory details
 * and object requests use their object metadata. Any other request uses the storage's configured
 * folder location, and the result may be null.
 */
namespace jalridex.mdss.discovery.alibabacloud.service;

internal static class DiscoveryInformationExtensions
{
    internal static string? GetPrefix(this DiscoveryInformation discoveryInformation, AlibabaCloudStorageMessage storageMessage)
    {
        return discoveryInformation switch
        {
            DirectoryDiscoveryInformation directoryDiscoveryInformation => directoryDiscoveryInformation.DirectoryDetails,
            ObjectDiscoveryInformation objectDiscoveryInformation => objectDiscoveryInformation.ObjectMetadata,
            _ => storageMessage.AlibabaCloudSource.FolderLocation
        };
    }
}
