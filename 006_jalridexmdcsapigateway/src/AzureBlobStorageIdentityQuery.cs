/*
 * Decides whether saving an Azure Blob storage would clash with an existing one, either by the
 * same name or by pointing at the same tenant, storage account and container.
 * CheckStorageAlreadyExists loads the provider's storages once into a list and runs both tests on
 * it. When the candidate has an Id (an edit), the record with that Id is dropped first, so the
 * storage is not matched against its own saved copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class AzureBlobStorageIdentityQuery : IStorageIdentityQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly AzureBlobStorage _azureBlobStorage;
        
        public AzureBlobStorageIdentityQuery(IStorageProvider storageProvider, AzureBlobStorage storage)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _azureBlobStorage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public async Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var storages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false)).ToList();

            if (IsAnAddStorageAction())
            {
                return storages.Any(HasSameName) || HasSameStorageAccountAndContainerConfiguration(storages);
            }
            
            // ToList materialises the filtered set because both the name test and the
            // configuration test scan it.
            var filteredStorages = storages.Where(e => !string.Equals(e.Id, _azureBlobStorage.Id)).ToList();
            
            return filteredStorages.Any(HasSameName) || HasSameStorageAccountAndContainerConfiguration(filteredStorages);
        }
        
        /// <summary>
        /// Only AzureBlobSdk records are kept before the cast to AzureBlobStorage, and Cast throws
        /// if such a record is not of that type. All three fields must match ordinally: the same
        /// tenant and account with containers "logs" and "Logs" is not a clash.
        /// </summary>
        private bool HasSameStorageAccountAndContainerConfiguration(IEnumerable<Storage> storages)
        {
            return storages
                .Where(e => e.StorageType.ProtocolType == StorageProtocolType.AzureBlobSdk)
                .Cast<AzureBlobStorage>()
                .Any(e => string.Equals(e.StorageCredentials.TenantId, _azureBlobStorage.StorageCredentials.TenantId)
                          && string.Equals(e.StorageCredentials.StorageAccount, _azureBlobStorage.StorageCredentials.StorageAccount)
                          && string.Equals(e.Source.Container, _azureBlobStorage.Source.Container));
        }
        
        private bool IsAnAddStorageAction()
        {
            //The Id is null or blank when we are adding new storage.
            return _azureBlobStorage.Id.IsNullOrWhiteSpace();
        }

        private bool HasSameName(Storage storage)
        {
            return string.Equals(storage.Name, _azureBlobStorage.Name);
        }
    }
}
