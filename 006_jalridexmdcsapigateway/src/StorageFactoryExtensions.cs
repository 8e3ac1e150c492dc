using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class StorageFactoryExtensions
    {
        /// <summary>
        /// UpdateStorage that also keeps the stored client id, for the amend handlers that pass it.
        /// </summary>
        public static Storage UpdateStorage(this IStorageFactory storageFactory, StorageVendorType storageVendorType, string storageId,
            string clientId, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource)
        {
            var storage = storageFactory.UpdateStorage(storageVendorType, storageId, name, scanConfig, storageCredentials, storageSource);
            storage.ClientId = clientId;
            return storage;
        }
    }
}
