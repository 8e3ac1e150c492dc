using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Helpers for logging and classifying scan instances.
/// </summary>
public static class ScanInstanceDtoExtensions
{
    public static TemplateLog GetLogInfo(this ScanInstanceDto objectData)
    {
        // The template opens a parenthesis without closing it, so callers are expected to append
        // more fields and the closing part.
        return new TemplateLog("(scanInstanceUrl: {ScanInstanceUrl};", objectData.Url);
    }

    /// <summary>
    /// Checks if the given ScanInstance is of type MdCloud.
    /// </summary>
    public static bool IsMdCloud(this ScanInstanceDto scanInstance)
    {
        return scanInstance.ScanInstanceType == ScanInstanceTypeDto.MdCloud;
    }
}
