/*
 * Decides whether a requested scan update would change anything on the current scan.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal static class ScanDtoUpdateExtensions
{
    /// <summary>
    /// A null argument means the caller is not updating that field, so it is skipped. The method
    /// returns true on the first differing field.
    /// </summary>
    public static bool HasPropertyChanged(
        this ScanDto currentScan, DiscoveryState? discoveryState, ScanningState? scanningState, string? executionId, IList<string>? errors)
    {
        if (discoveryState != null && discoveryState != currentScan.DiscoveryState)
        {
            return true;
        }

        if (scanningState != null && scanningState != currentScan.ScanningState)
        {
            return true;
        }

        if (executionId != null && !string.Equals(executionId, currentScan.ExecutionId, StringComparison.Ordinal))
        {
            return true;
        }

        if (errors !=  null)
        {
            // The comparison is order-sensitive and treats null current errors as empty. For
            // example, ["a","b"] against ["b","a"] is a change, and an empty list against null is
            // not.
            if (!errors.SequenceEqual(currentScan.Errors ?? []))
            {
                return true;
            }
        }

        return false;
    }
}
