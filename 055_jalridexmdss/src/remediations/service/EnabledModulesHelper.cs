/*
 * Reports whether a storage protocol type is enabled by checking its integer value against the
 * configured enabled-module list.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
namespace jalridex.mdss.remediations.service;

internal static class EnabledModulesHelper
{
    internal static bool IsProtocolTypeEnabled(StorageProtocolType protocolType) =>
        CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);
}
