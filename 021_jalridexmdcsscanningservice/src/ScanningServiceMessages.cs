/*
 * Request and response types passed between the scanning service's handlers and pipelines. Most
 * are init-only, and required members must be set at construction. Responses extend
 * HandlerResponse and carry the created id or the loaded data. A few interfaces give the pipelines
 * and download handlers their own injectable names.
 */
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal sealed class AddScanPoolCommandRequest : LogRequest, IRequest<AddScanPoolCommandResponse>
{
    internal required AddScanPoolDto ScanPool { get; init; }
}

internal sealed class AddScanPoolCommandResponse : HandlerResponse
{
    public string? ScanPoolId { get; init; }
}

internal sealed class DeleteScanPoolCommandRequest : LogRequest, IRequest<DeleteScanPoolCommandResponse>
{
    internal required string ScanPoolId { get; init; }
}

internal sealed class DeleteScanPoolCommandResponse : HandlerResponse;

/// <summary>
/// Implements no IRequest, so it reaches its handler through IAddScanInstanceCommandPipeline rather
/// than the mediator.
/// </summary>
internal sealed class AddScanInstanceCommandRequest : LogRequest
{
    internal required AddScanInstanceDto ScanInstance { get; init; }
}

internal sealed class AddScanInstanceCommandResponse : HandlerResponse
{
    public string? ScanInstanceId { get; init; }
}

internal sealed class DeleteScanInstanceCommandRequest : LogRequest, IRequest<DeleteScanInstanceCommandResponse>
{
    internal required string ScanInstanceId { get; init; }
}

/// <summary>
/// Deletes an instance without the last-instance-in-pool rule (used when its pool is deleted).
/// </summary>
internal sealed class DeleteInstanceRequest : LogRequest, IRequest<DeleteScanInstanceCommandResponse>
{
    /// <summary>
    /// Answered with the same response type as DeleteScanInstanceCommandRequest, so callers handle
    /// both deletions alike.
    /// </summary>
    internal required string ScanInstanceId { get; init; }
}

internal sealed class DeleteScanInstanceCommandResponse : HandlerResponse;

internal interface IAddScanInstanceCommandPipeline : IPipeline<AddScanInstanceCommandRequest, AddScanInstanceCommandResponse>;

internal interface IUpdateScanInstancePipeline : IPipeline<UpdateScanInstanceCommandRequest, UpdateScanInstanceCommandResponse>;

internal interface IGetScanInstanceStatusPipeline : IPipeline<GetScanInstanceStatusRequest, GetScanInstanceStatusResponse>;

public sealed class GetScanInstancePipelineResponse : HandlerResponse
{
    public ScanInstanceDto? ScanInstance { get; init; }
}

public sealed class GetScanInstanceWithLoadDataPipelineRequest
{
    /// <summary>
    /// The scan-ready event whose pool settings, and failover pool settings, select the instance.
    /// </summary>
    public required ObjectReadyForScanEvent Message { get; init; }
}

public sealed class GetScanInstanceWithLoadDataPipelineResponse : HandlerResponse
{
    public ScanInstanceDto? ScanInstance { get; init; }
}

public sealed class GetScanningDataPipelineRequest
{
    public required ObjectReadyForScanEvent Message { get; init; }
}

public sealed class GetScanningDataPipelineResponse : HandlerResponse
{
    public ScanningData? ScanningData { get; init; }
}

internal sealed class GetScanResultsQueryRequest : IRequest<GetScanResultsQueryResponse>
{
    /// <summary>
    /// GetScanResultsQueryHandler reads DataId and RestIp from this and treats both as set.
    /// </summary>
    public required ScanInstanceRequestResult InitScanResult { get; init; }
    public required ScanSettings ScanSettings { get; init; }
    public required ScanRequest ScanRequest { get; init; }
}

public sealed class GetScanResultsQueryResponse : HandlerResponse
{
    public CoreScanResultRest? CoreScanResultRest { get; init; }
    public string? CoreScanResultsString { get; init; }
    /// <summary>
    /// Settable after construction, unlike the init-only members, so a later step can mark archive
    /// waiting on a finished response.
    /// </summary>
    public bool WaitingForArchiveCompletion { get; set; }
    public int? ArchiveTotalFiles { get; set; }
}

internal interface IDownloadHandler
{
    Task<ContentData> Handle(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken);
}

internal interface IDownloadHandlersFactory
{
    IDownloadHandler CreateDownloadHandler(DownloadObjectInformation downloadObjectInformation);
}

/// <summary>
/// Names the scan lookup a caller should run: by id or by event filter.
/// </summary>
public enum GetScanQueryToCall
{
    GetById,
    GetByEventFilter,
}
