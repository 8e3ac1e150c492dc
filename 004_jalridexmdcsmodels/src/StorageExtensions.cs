/*
 * Builds log labels from a storage's name, id and type fields, and compares storages by id alone.
 */
namespace jalridex.mdcs.models
{
    public static class StorageExtensions
    {
        public static string GetLogInfo(this Storage storage)
        {
            // Example: a storage named Docs with the Azure Blob type and id 42 gives Docs
            // (Category: Object, Protocol: AzureBlobSdk, Vendor: AzureBlob; Id: 42).
            return $"{storage.Name} ({GetStorageType(storage)}; Id: {storage.Id})";
        }

        internal static string GetAuditLogInfo(this Storage storage)
        {
            return storage.Name + " (Id: " + storage.Id + ")";
        }

        private static string GetStorageType(this Storage storage)
        {
            return $"Category: {storage.StorageType.CategoryType}, " +
                   $"Protocol: {storage.StorageType.ProtocolType}, " +
                   $"Vendor: {storage.StorageType.VendorType}";
        }

        public static bool IsDestinationStorageSameAsSource(this Storage sourceStorage, Storage destinationStorage)
        {
            // Ordinal comparison of ids; two storages that both lack an id count as the same.
            return string.Equals(sourceStorage.Id, destinationStorage.Id);
        }
    }
}
