/*
 * Creates regular, new-files and single-file discoveries for a OneDrive storage; only the
 * single-file one takes file details.
 */
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service;

public interface IOneDriveDiscoveryFactory
{
    IStorageDiscovery CreateOneDriveRegularDiscovery(OneDriveStorage oneDriveStorage);
    IStorageDiscovery CreateOneDriveNewFilesDiscovery(OneDriveStorage oneDriveStorage);
    IStorageDiscovery CreateOneDriveProcessFileDiscovery(OneDriveStorage oneDriveStorage, OneDriveFileDiscoveryDetails oneDriveDetails);
}
