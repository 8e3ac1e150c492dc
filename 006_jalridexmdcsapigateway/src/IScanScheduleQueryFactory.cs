/*
 * Builds schedule queries for a storage's next scan and schedule count, plus a paged schedule
 * listing with a filter.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IScanScheduleQueryFactory
    {
        IGetNextScheduledScanQuery GetNextScheduledScanQuery(string storageId);
        IGetScanSchedulesCountQuery GetScanSchedulesCount(string storageId);
        IEnumerateScanSchedulesQuery EnumerateScanSchedulesQuery(PaginatorParams enumerateScanSchedulesParams, ScanScheduleFilter scheduleFilter);
    }
}
