/*
 * Picks the discovery factory that matches a storage's protocol type and wraps it in a storage
 * handler. All five discovery factories are injected once and shared by every handler created.
 * Each call returns a new wrapper around one of them.
 */
using System;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service
{
    internal sealed class StorageHandlerServiceFactory : IStorageHandlerServiceFactory
    {
        private readonly IBoxDiscoveryFactory _boxDiscoveryFactory;
        private readonly IAwsSdkDiscoveryFactory _awsSdkDiscoveryFactory;
        private readonly IOneDriveDiscoveryFactory _oneDriveDiscoveryFactory;
        private readonly ISmbDiscoveryFactory _smbDiscoveryFactory;
        private readonly IAzureBlobDiscoveryFactory _azureBlobDiscoveryFactory;

        public StorageHandlerServiceFactory(IBoxDiscoveryFactory boxDiscoveryFactory,
            IAwsSdkDiscoveryFactory awsSdkDiscoveryFactory, IOneDriveDiscoveryFactory oneDriveDiscoveryFactory,
            ISmbDiscoveryFactory smbDiscoveryFactory,
            IAzureBlobDiscoveryFactory azureBlobDiscoveryFactory)
        {
            _boxDiscoveryFactory = boxDiscoveryFactory ?? throw new ArgumentNullException(nameof(boxDiscoveryFactory));
            _awsSdkDiscoveryFactory =
                awsSdkDiscoveryFactory ?? throw new ArgumentNullException(nameof(awsSdkDiscoveryFactory));
            _oneDriveDiscoveryFactory =
                oneDriveDiscoveryFactory ?? throw new ArgumentNullException(nameof(oneDriveDiscoveryFactory));
            _smbDiscoveryFactory = smbDiscoveryFactory ?? throw new ArgumentNullException(nameof(smbDiscoveryFactory));
            _azureBlobDiscoveryFactory =
                azureBlobDiscoveryFactory ?? throw new ArgumentNullException(nameof(azureBlobDiscoveryFactory));
        }

        public IStorageHandler CreateStorageHandler(Storage storage)
        {
            // The switch uses StorageType.ProtocolType alone, so the storage and its StorageType
            // must not be null. For example, a storage with the Smb protocol gets an
            // SmbFactoryWrapper around the SMB factory. Any protocol value without an arm here
            // throws ArgumentOutOfRangeException naming the storage parameter. Supporting a new
            // protocol therefore needs both an injected factory and an arm here.
            return storage.StorageType.ProtocolType switch
            {
                StorageProtocolType.AwsSdk => new AmazonS3FactoryWrapper(_awsSdkDiscoveryFactory),
                StorageProtocolType.GraphSdk => new OneDriveFactoryWrapper(_oneDriveDiscoveryFactory),
                StorageProtocolType.BoxSdk => new BoxFactoryWrapper(_boxDiscoveryFactory),
                StorageProtocolType.Smb => new SmbFactoryWrapper(_smbDiscoveryFactory),
                StorageProtocolType.AzureBlobSdk => new AzureBlobFactoryWrapper(_azureBlobDiscoveryFactory),
                _ => throw new ArgumentOutOfRangeException(nameof(storage))
            };
        }
    }
}
