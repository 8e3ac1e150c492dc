/*
 * Reads DISCOVERY_SERVICE_SMB_RTP_HANDLING once, in the static constructor, and keeps the parsed
 * strategy for the life of the process. A missing or blank value falls back to DiscoverNewObjects.
 */
using jalridex.mdss.discovery.smb.service;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.smb.service;

internal static class EnvironmentVariable
{
    private const string DiscoveryServiceSmbRtpHandlingEnvName = "DISCOVERY_SERVICE_SMB_RTP_HANDLING";

    public static RtpHandlingStrategy SmbRtpHandlingEnv { get; }

    static EnvironmentVariable()
    {
        SmbRtpHandlingEnv = GetSmbRtpHandling();
    }

    private static RtpHandlingStrategy GetSmbRtpHandling()
    {
        var envValue = Environment.GetEnvironmentVariable(DiscoveryServiceSmbRtpHandlingEnvName);

        if (!string.IsNullOrWhiteSpace(envValue))
            return GenericParser.ParseToEnum<RtpHandlingStrategy>(envValue);

        return RtpHandlingStrategy.DiscoverNewObjects;
    }
}
