/*
 * Defines the event bus request for querying scans and its reply. The request pairs a filter with
 * the query to run, and the response carries the matching scans and a count.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    public sealed class GetScanEvent : EventBusInternalMessage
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
        /// <summary>
        /// Unless a caller sets it, results sort by start time, newest first. Each filter instance
        /// builds its own default sort object.
        /// </summary>
        public CustomScanSortDto ScanSortOrder { get; init; } = new CustomScanSortDto([ScanSortOptionDto.StartedAt], [SortingOrderDto.Desc]);
    }

    public class GetScanEventRpcResponse : RpcResponse
    {
        public IEnumerable<ScanDto>? Scans { get; init; }
        public long TotalCount { get; init; }
    }
}
