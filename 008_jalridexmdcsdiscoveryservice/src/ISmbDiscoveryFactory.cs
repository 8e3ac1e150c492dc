/*
 * Creates regular, new-files and single-file discoveries for an SMB storage; only the single-file
 * one takes file details.
 */
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

public interface ISmbDiscoveryFactory
{
    IStorageDiscovery CreateSmbRegularDiscovery(SmbStorage smbStorage);
    IStorageDiscovery CreateSmbNewFilesDiscovery(SmbStorage smbStorage);
    IStorageDiscovery CreateSmbProcessFileDiscovery(SmbStorage smbStorage, SmbFileDiscoveryDetails smbDetails);
}
