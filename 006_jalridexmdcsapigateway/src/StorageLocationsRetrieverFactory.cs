/*
 * Returns a locations retriever for a storage, chosen by vendor type. Only Azure Blob storages are
 * supported; they get a containers retriever built with the injected Azure Blob requests factory.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway;

public sealed class StorageLocationsRetrieverFactory : IStorageLocationsRetrieverFactory
{
    private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;

    public StorageLocationsRetrieverFactory(IAzureBlobRequestsFactory azureBlobRequestsFactory)
    {
        _azureBlobRequestsFactory = azureBlobRequestsFactory ?? throw new ArgumentNullException(nameof(azureBlobRequestsFactory));
    }

    public IStorageLocationsRetriever Create(Storage storage)
    {
        // Every other vendor throws LocationsNotAvailableForStorageException with the storage type
        // name in its message. For example, a type named X gives "X does not support retrieving
        // locations".
        return storage.StorageType.VendorType switch
        {
            StorageVendorType.AzureBlob  => new AzureBlobContainersRetriever(_azureBlobRequestsFactory, (AzureBlobStorage)storage),
            _                            => throw new LocationsNotAvailableForStorageException($"{storage.StorageType.Name} does not support retrieving locations")
        };
    }
}
