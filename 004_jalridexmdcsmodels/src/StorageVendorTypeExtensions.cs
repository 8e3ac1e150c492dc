/*
 * Maps a storage vendor type to capability flags: Box and OneDrive support users, only AzureBlob
 * supports location, and every other value gets false from both.
 */
namespace jalridex.mdcs.models;

public static class StorageVendorTypeExtensions
{
    public static bool DoesStorageSupportUsers(this StorageVendorType storageVendorType)
    {
        return storageVendorType is StorageVendorType.Box or StorageVendorType.OneDrive;
    }

    public static bool DoesStorageSupportLocation(this StorageVendorType storageVendorType)
    {
        return storageVendorType is StorageVendorType.AzureBlob;
    }
}
