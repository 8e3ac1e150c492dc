/*
 * Creates regular, new-files and single-file discoveries for an Azure Blob storage; only the
 * single-file one takes file details.
 */
using jalridex.mdcs.azureblob;

namespace jalridex.mdcs.discovery.service;

public interface IAzureBlobDiscoveryFactory
{
    IStorageDiscovery CreateAzureBlobRegularDiscovery(AzureBlobStorage azureBlobStorage);
    IStorageDiscovery CreateAzureBlobNewFilesDiscovery(AzureBlobStorage azureBlobStorage);
    IStorageDiscovery CreateAzureBlobProcessFileDiscovery(AzureBlobStorage azureBlobStorage, AzureBlobFileDiscoveryDetails azureBlobDetails);
}
