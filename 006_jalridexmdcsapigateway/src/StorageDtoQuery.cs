/*
 * Base class for queries that turn a stored Storage into an API DTO. Subclasses look up a storage
 * through the protected StorageProvider and pass it to CreateStorageDto. That method fetches the
 * core pool named in the storage's scan configuration, converts it, and picks the DTO type from
 * the storage's protocol.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal abstract class StorageDtoQuery
    {
        protected readonly IStorageProvider StorageProvider;
        private readonly ICorePoolProvider _corePoolProvider;

        protected StorageDtoQuery(IStorageProvider storageProvider, ICorePoolProvider corePoolProvider)
        {
            StorageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider)); ;
            _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));;
        }

        protected async Task<StorageDto> CreateStorageDto(Storage storage, 
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // The core pool is loaded before the protocol is inspected, so even a storage with an
            // unhandled protocol costs one core pool lookup before the throw.
            var corePool = await _corePoolProvider.GetById(storage.ScanConfig.CorePoolId, cancellationToken)
                .ConfigureAwait(false);
            
            var corePoolDto = CorePoolToCorePoolDtoConverter.Convert(corePool);
            
            switch (storage.StorageType.ProtocolType)
            {
                case StorageProtocolType.BoxSdk:
                    return new BoxStorageDto(storage, corePoolDto);
                case StorageProtocolType.AwsSdk:
                    return new AmazonS3StorageDto(storage, corePoolDto);
                case StorageProtocolType.GraphSdk:
                    return new OneDriveStorageDto(storage, corePoolDto);
                case StorageProtocolType.Smb:
                    return new SmbStorageDto(storage, corePoolDto);
                case StorageProtocolType.AzureBlobSdk:
                    return new AzureBlobStorageDto(storage, corePoolDto);
                // A protocol without a case here throws ArgumentOutOfRangeException, so each new
                // protocol needs its own case and DTO type.
                default:
                    throw new ArgumentOutOfRangeException();;
            }
        }
    }
}
