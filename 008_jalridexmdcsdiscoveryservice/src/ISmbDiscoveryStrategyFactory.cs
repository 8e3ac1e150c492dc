/*
 * Chooses the SMB strategy, with one for real-time runs and one for regular runs.
 */
namespace jalridex.mdcs.discovery.service;

public interface ISmbDiscoveryStrategyFactory
{
    ISmbDiscoveryStrategy CreateRtpProcessStrategy(SmbStorage smbStorage);
    ISmbDiscoveryStrategy CreateRegularProcessStrategy(SmbStorage smbStorage);
}
