/*
 * Builds concrete Storage objects from a vendor type and shared parts. UpdateStorage keeps a
 * caller-supplied Id and ClientId, while CreateStorage generates a new GUID string for ClientId
 * and leaves Id null. Both route through one switch that maps ten vendor types to their Storage
 * subclasses. A generic helper then fills the same six properties on each subclass.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public sealed class StorageFactory : IStorageFactory
    {
        /// <summary>
        /// The update path reorders its arguments: clientId and storageId go last, matching
        /// CreateStorageCore's positional order.
        /// </summary>
        public Storage UpdateStorage(StorageVendorType storageVendorType, string storageId, string clientId, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource)
        {
            return CreateStorageCore(storageVendorType, name, scanConfig, storageCredentials, storageSource, clientId, storageId);
        }

        /// <summary>
        /// Example: CreateStorage(AzureBlob, "n", ...) returns an AzureBlobStorage named "n" with
        /// Id null and a freshly generated GUID string as ClientId.
        /// </summary>
        public Storage CreateStorage(StorageVendorType storageVendorType, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource)
        {
            return CreateStorageCore(storageVendorType, name, scanConfig, storageCredentials, storageSource, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// clientId comes before the optional storageId here, while CreateStorageWithType takes
        /// storageId first; swapping positions would put the Id into ClientId.
        /// </summary>
        private static Storage CreateStorageCore(StorageVendorType storageVendorType, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource, string clientId, string? storageId = null)
        {
            // Any vendor type without an arm, including a newly added enum value, throws
            // ArgumentOutOfRangeException, so each new storage type needs its own arm here.
            return storageVendorType switch
                   {
                       StorageVendorType.OneDrive => CreateStorageWithType<OneDriveStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.AzureFiles => CreateStorageWithType<AzureFilesStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.AmazonS3 => CreateStorageWithType<AmazonS3Storage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.S3Compatible => CreateStorageWithType<S3CompatibleStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.DellIsilon => CreateStorageWithType<DellIsilonStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.SmbCompatible => CreateStorageWithType<SmbCompatibleStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.BoxCompany => CreateStorageWithType<BoxStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.AzureBlob => CreateStorageWithType<AzureBlobStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.AlibabaCloud => CreateStorageWithType<AlibabaCloudStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       StorageVendorType.GoogleCloud => CreateStorageWithType<GoogleCloudStorage>(name, scanConfig, storageId, clientId, storageCredentials, storageSource),
                       _ => throw new ArgumentOutOfRangeException(nameof(storageVendorType), storageVendorType, null)
                   };
        }

        /// <summary>
        /// The new() constraint requires every mapped Storage subclass to have a public
        /// parameterless constructor. The given scanConfig, credentials and source objects are
        /// assigned directly, not cloned.
        /// </summary>
        private static Storage CreateStorageWithType<T>(string name, ScanConfig scanConfig, string? storageId, string clientId, StorageCredentials storageCredentials, StorageSource storageSource) where T : Storage, new()
        {
            var storage = new T
            {
                Name = name,
                ScanConfig = scanConfig,
                Id = storageId,
                ClientId = clientId,
                StorageCredentials = storageCredentials,
                Source = storageSource
            };

            return storage;
        }
    }
}
