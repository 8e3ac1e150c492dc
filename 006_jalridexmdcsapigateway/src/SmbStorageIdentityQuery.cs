/*
 * Decides whether saving an SMB storage would clash with an existing one, either by name or by the
 * same server and share path. CheckStorageAlreadyExists loads the provider's storages once. For an
 * edit (non-blank Id) the candidate's own record is filtered out before both tests, so re-saving
 * an unchanged storage is not reported as a duplicate.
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
    internal sealed class SmbStorageIdentityQuery : IStorageIdentityQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly SmbStorage _smbStorage;
        
        public SmbStorageIdentityQuery(IStorageProvider storageProvider, SmbStorage storage)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _smbStorage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public async Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var storages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false)).ToList();

            if (IsAnAddStorageAction())
            {
                return storages.Any(HasSameName) || HasSameServerAndPathConfiguration(storages);
            }

            var filteredStorages = storages.Where(e => !string.Equals(e.Id, _smbStorage.Id)).ToList();

            return filteredStorages.Any(HasSameName) || HasSameServerAndPathConfiguration(filteredStorages);
        }
        
        /// <summary>
        /// Only Smb-protocol records are cast to SmbStorage and compared. Server and share path
        /// must both match ordinally. For example, share path "data" on server "fs01" clashes with
        /// the same pair, but not with "Data" on "fs01" or with "data" on "fs02".
        /// </summary>
        private bool HasSameServerAndPathConfiguration(IEnumerable<Storage> storages)
        {
            return storages
                .Where(e => e.StorageType.ProtocolType == StorageProtocolType.Smb)
                .Cast<SmbStorage>()
                .Any(e => string.Equals(e.StorageCredentials.Server, _smbStorage.StorageCredentials.Server)
                          && string.Equals(e.Source.SharePath, _smbStorage.Source.SharePath));
        }
        
        private bool IsAnAddStorageAction()
        {
            //The Id is null or blank when we are adding new storage.
            return _smbStorage.Id.IsNullOrWhiteSpace();
        }

        private bool HasSameName(Storage storage)
        {
            return string.Equals(storage.Name, _smbStorage.Name);
        }
    }
}
