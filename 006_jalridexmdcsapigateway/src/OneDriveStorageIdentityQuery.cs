/*
 * Decides whether saving a OneDrive storage would clash with an existing one, judging by name
 * only, unlike the Smb, Box and Azure Blob checks. The provider's storages are read once. A
 * candidate without an Id is compared with all of them, while one with an Id skips the record
 * sharing that Id, so an edit that keeps its name is not reported as a duplicate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class OneDriveStorageIdentityQuery : IStorageIdentityQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly OneDriveStorage _oneDriveStorage;
        
        public OneDriveStorageIdentityQuery(IStorageProvider storageProvider, OneDriveStorage storage)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _oneDriveStorage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public async Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var storages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false)).ToList();

            if (IsAnAddStorageAction())
            {
                return storages.Any(HasSameName);
            }
            
            // Ids are compared ordinally, so only a record whose Id matches exactly is skipped.
            return storages.Where(e => !string.Equals(e.Id, _oneDriveStorage.Id))
                .Any(HasSameName);
        }

        private bool IsAnAddStorageAction()
        {
            //The Id is null or blank when we are adding new storage.
            return _oneDriveStorage.Id.IsNullOrWhiteSpace();
        }

        private bool HasSameName(Storage storage)
        {
            return string.Equals(storage.Name, _oneDriveStorage.Name);
        }
    }
}
