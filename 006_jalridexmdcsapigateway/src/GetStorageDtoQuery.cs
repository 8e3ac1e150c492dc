/*
 * Fetches one storage by the Id given at construction and turns it into a protocol-specific DTO
 * via the base class's CreateStorageDto, which also resolves the storage's core pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class GetStorageDtoQuery : StorageDtoQuery, IGetStorageDtoQuery
    {
        private readonly string _storageId;
        
        public GetStorageDtoQuery(IStorageProvider storageProvider, ICorePoolProvider corePoolProvider,
            string storageId)
            : base(storageProvider, corePoolProvider)
        {
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        }

        public async Task<StorageDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await StorageProvider.GetById(_storageId, cancellationToken)
                .ConfigureAwait(false);

            // A storage the provider does not find yields null rather than an error DTO, so
            // callers have to check for null.
            if (storage is null)
                return null;

            var storageDto = await CreateStorageDto(storage, cancellationToken).ConfigureAwait(false);

            return storageDto;
        }
    }
}
