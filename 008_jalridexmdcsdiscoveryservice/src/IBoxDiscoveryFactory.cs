/*
 * Creates regular, new-files and single-file discoveries for a Box storage; only the single-file
 * one takes file details.
 */
using jalridex.mdcs.box;

namespace jalridex.mdcs.discovery.service;

public interface IBoxDiscoveryFactory
{
    IStorageDiscovery CreateBoxRegularDiscovery(BoxStorage boxStorage);
    IStorageDiscovery CreateBoxNewFilesDiscovery(BoxStorage boxStorage);
    IStorageDiscovery CreateBoxProcessFileDiscovery(BoxStorage boxStorage, BoxFileDiscoveryDetails boxDetails);
}
