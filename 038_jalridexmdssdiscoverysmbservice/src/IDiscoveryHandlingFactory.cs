/*
 * Picks the SMB discovery handling strategy for a given RtpHandlingStrategy value.
 */
namespace jalridex.mdss.discovery.smb.service;

internal interface IDiscoveryHandlingFactory
{
    IDiscoveryHandlingStrategy CreateProcessingHandlingStrategy(RtpHandlingStrategy strategy);
}
