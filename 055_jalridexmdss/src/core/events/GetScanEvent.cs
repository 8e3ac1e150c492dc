/*
 * Event-bus request for scans, pairing a required filter with the query to call. Every filter
 * criterion is nullable, and the multi-valued ones take collections of ids, types or states. The
 * dates and pagination use their own filter types. Unless a caller sets another order, results
 * sort by last scan start, descending.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations.service;

namespace jalridex.mdss.core.events;

public class GetScanEvent : EventBusInternalMessage
{
    public required GetScanEventFilter Filter { get; init; }
    public required GetScanQueryToCall QueryToCall { get; init; }
}

public class GetScanEventFilter
{
    public IEnumerable<string>? ScanId { get; init; }
    public string? Name { get; init; }
    public IEnumerable<ScanType>? ScanType { get; init; }
    public IEnumerable<DiscoveryState>? DiscoveryState { get; init; }
    public IEnumerable<ScanningState>? ScanningState { get; init; }
    public string? StorageId { get; init; }
    public ScanDateFilter? ScanStart { get; init; }
    public ScanDateFilter? ScanFinish { get; init; }
    public ScansPagination? Pagination { get; init; }

    public CustomScanSortDto ScanSortOrder { get; init; } =
        new([ScanSortOptionDto.LastScanStart], [SortingOrderDto.Descending]);
}
