/*
 * Bus request for a scan query. It pairs a filter with the query to call. The filter holds
 * optional id, type and state lists, a name and a storage id, start and finish date filters,
 * optional pagination and a sort order.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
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

    public ScanDateFilter ScanStart { get; init; }
    public ScanDateFilter ScanFinish { get; init; }
    public ScansPagination? Pagination { get; init; }

    /// <summary>
    /// When the sender sets no sort, scans are ordered by start time, newest first.
    /// </summary>
    public CustomScanSortDto ScanSortOrder { get; init; } = new(
        [ScanSortOptionDto.ScanStartTime],
        [SortingOrderDto.Descending]);
}
