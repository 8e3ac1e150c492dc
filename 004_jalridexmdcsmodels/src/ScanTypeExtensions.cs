/*
 * IsRealTimeProcessing is true only for NewFiles, and therefore also for RealTime, since both
 * share one value.
 */
namespace jalridex.mdcs.models;

public static class ScanTypeExtensions
{
    public static bool IsRealTimeProcessing(this ScanType scanType)
        => scanType == ScanType.NewFiles;
}
