/*
 * Picks the path a discovery starts from: a directory request's DirectoryDetails, an object
 * request's ObjectMetadata, or otherwise the storage source's folder, which becomes empty when
 * unset.
 */
namespace jalridex.mdss.discovery.azurefiles.service
{
    internal static class DiscoveryInformationExtensions
    {
        internal static string GetPrefix(this DiscoveryInformation discoveryInformation,
            AzureFilesStorageMessage storageMessage)
        {
            return discoveryInformation switch
            {
                DirectoryDiscoveryInformation directoryDiscoveryInformation => directoryDiscoveryInformation.DirectoryDetails,
                ObjectDiscoveryInformation objectDiscoveryInformation => objectDiscoveryInformation.ObjectMetadata,
                _ => storageMessage.AzureFilesSource.FolderLocation ?? string.Empty,
            };
        }
    }
}
