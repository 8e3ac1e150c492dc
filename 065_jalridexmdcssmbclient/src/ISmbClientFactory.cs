/*
 * Creates SMB discovery clients and file clients bound to one stored share.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.smb.client;

public interface ISmbClientFactory
{
    ISmbDiscoveryClient CreateSmbDiscoveryClient(SmbStorage smbStorage);

    ISmbFileClient CreateSmbFileClient(SmbStorage smbStorage);
}
