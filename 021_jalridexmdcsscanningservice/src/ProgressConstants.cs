/*
 * Progress percentages: 75 marks archive processing as pending, and 100 is the maximum.
 */
namespace jalridex.mdcs.scanning.service;

internal static class ProgressConstants
{
    internal const short ArchivePendingPercentage = 75;
    internal const short MaxPercentage = 100;
}
