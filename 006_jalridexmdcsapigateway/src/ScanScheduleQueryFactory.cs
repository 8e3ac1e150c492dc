/*
 * Builds read-only scan schedule queries over the storage provider. They cover the next scheduled
 * scan for a storage, its schedule count, and a paged, filtered schedule list.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class ScanScheduleQueryFactory : IScanScheduleQueryFactory
{
    private readonly IStorageProvider _storageProvider;
    private readonly IUserProvider _userProvider;

    public ScanScheduleQueryFactory(IStorageProvider storageProvider, IUserProvider userProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
    }

    public IGetNextScheduledScanQuery GetNextScheduledScanQuery(string storageId)
    {
        return new GetNextScheduledScanQuery(storageId, _storageProvider);
    }

    public IGetScanSchedulesCountQuery GetScanSchedulesCount(string storageId)
    {
        return new GetScanSchedulesCountQuery(_storageProvider, storageId);
    }

    /// <summary>
    /// Only the enumeration also receives the user provider. The paging and filter objects are
    /// passed on without checks here.
    /// </summary>
    public IEnumerateScanSchedulesQuery EnumerateScanSchedulesQuery(PaginatorParams paginatorParams, ScanScheduleFilter scheduleFilter)
    {
        return new EnumerateScanSchedulesQuery(_storageProvider, _userProvider, paginatorParams, scheduleFilter);
    }
}
