/*
 * Scan query: a required filter and a GetScanQueryToCall selector go out, and the reply returns a
 * nullable ScanDto sequence with a total count. The filter's match members are all nullable;
 * ScanStart, ScanFinish and Pagination stay null unless initialized, and the sort order defaults
 * to name, descending.
 */
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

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

    public ScanDateFilter ScanStart { get; init; } = null!;
    public ScanDateFilter ScanFinish { get; init; } = null!;

    public ScansPagination Pagination { get; init; } = null!;

    /// <summary>
    /// Builds a new filter that copies every other member and swaps in only Pagination; the
    /// original is left as it was, and the sequences are passed on by reference, not copied.
    /// </summary>
    public GetScanEventFilter WithPagination(ScansPagination? pagination)
    => new()
    {
        ScanId = ScanId,
        Name = Name,
        ScanType = ScanType,
        DiscoveryState = DiscoveryState,
        ScanningState = ScanningState,
        StorageId = StorageId,
        ScanSortOrder = ScanSortOrder,

        ScanStart = ScanStart,
        ScanFinish = ScanFinish,

        Pagination = pagination
    };


    public CustomScanSortDto ScanSortOrder { get; init; } = new CustomScanSortDto(new[] { ScanSortOptionDto.Name }, new[] { SortingOrderDto.Descending });
}

public class GetScanEventRpcResponse : RpcResponse
{
    public IEnumerable<ScanDto>? Scans { get; init; }
    public long TotalCount { get; init; }
}
