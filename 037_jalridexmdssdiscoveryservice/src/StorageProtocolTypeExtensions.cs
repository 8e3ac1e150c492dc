/*
 * A protocol counts as enabled when its numeric enum value appears in the configured
 * EnabledModules set.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.service;

internal static class StorageProtocolTypeExtensions
{
    public static bool IsEnabled(this StorageProtocolType protocolType)
    {
        return CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);
    }
}
