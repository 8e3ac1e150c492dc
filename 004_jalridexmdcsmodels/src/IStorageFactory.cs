/*
 * Builds Storage models from a vendor type, name, scan settings, credentials and source.
 * UpdateStorage also takes the existing storage's id, while CreateStorage takes none.
 */
namespace jalridex.mdcs.models;

public interface IStorageFactory
{
    Storage UpdateStorage(
        StorageVendorType storageVendorType,
        string storageId,
        string name,
        ScanConfig scanConfig,
        StorageCredentials storageCredentials,
        StorageSource storageSource);

    Storage CreateStorage(
        StorageVendorType storageVendorType,
        string name,
        ScanConfig scanConfig,
        StorageCredentials storageCredentials,
        StorageSource storageSource);
}
