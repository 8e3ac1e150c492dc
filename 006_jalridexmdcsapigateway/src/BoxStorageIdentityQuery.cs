/*
 * Decides whether saving a Box storage would clash with an existing one, either by name or by
 * matching Box configuration. CheckStorageAlreadyExists reads the provider's storages once and
 * drops the candidate's own record when it has an Id. It then checks names first and configuration
 * second, and the || stops at the first hit.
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
    internal sealed class BoxStorageIdentityQuery : IStorageIdentityQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly BoxStorage _boxStorage;
        
        public BoxStorageIdentityQuery(IStorageProvider storageProvider, BoxStorage storage)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _boxStorage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public async Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var storages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false)).ToList();

            if (IsAnAddStorageAction())
            {
                return storages.Any(HasSameName) || HasSamePathAndUsernameAndGroupConfiguration(storages);
            }
            
            // Materialised once because both tests below walk this set.
            var filteredStorages = storages.Where(e => !string.Equals(e.Id, _boxStorage.Id)).ToList();
            
            return filteredStorages.Any(HasSameName) || HasSamePathAndUsernameAndGroupConfiguration(filteredStorages);
        }
      
        private bool IsAnAddStorageAction()
        {
            //The Id is null or blank when we are adding new storage.
            return _boxStorage.Id.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Keeps only BoxSdk records, casts them to BoxStorage and leaves the comparison to
        /// BoxStorageEqualityComparer with the ByAll strategy. A new comparer is built for each
        /// record. Which fields ByAll compares is decided in that comparer, not here.
        /// </summary>
        private bool HasSamePathAndUsernameAndGroupConfiguration(IEnumerable<Storage> storages)
        {
            return storages
                .Where(e => e.StorageType.ProtocolType == StorageProtocolType.BoxSdk)
                .Cast<BoxStorage>()
                .Any(e => new BoxStorageEqualityComparer(BoxEqualityStrategy.ByAll).Equals(e, _boxStorage));
        }

        private bool HasSameName(Storage storage)
        {
            return string.Equals(storage.Name, _boxStorage.Name);
        }
    }
}
