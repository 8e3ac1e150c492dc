/*
 * Steps of the scan flow, each wrapping one dependency and turning its outcome into a
 * HandlerResponse result. Scan data is loaded through the mediator and a healthy instance is
 * picked from a pool's load balancer. Engine results are fetched through an IScan, and a download
 * handler is chosen by the type of the download information. Callers decide from Result whether to
 * go on.
 */
using System.Text.Json;
using jalridex.mdss.downloader;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Loads what one scan needs (file, scan, workflow, scan instance, storage) through InitializeScanningDataHandler.
/// </summary>
internal sealed class GetScanningDataPipeline(IMediator mediator) : IPipeline<GetScanningDataPipelineRequest, GetScanningDataPipelineResponse>
{
    public async Task<GetScanningDataPipelineResponse> Handle(GetScanningDataPipelineRequest request, CancellationToken cancellationToken)
    {
        // The file id and passwords come from the event's own message.
        var response = await mediator.Send(new InitializeScanningDataRequest
        {
            ObjectId = request.Message.ObjectId,
            Message = request.Message,
            Passwords = request.Message.Passwords
        }, cancellationToken);

        // A failure is logged here, but the response is still returned with the handler's result,
        // so the caller decides what to do.
        if (response.Result != HandlerResponse.ResultType.Success)
        {
            Serilog.Log.Error(response.Exception, "Failed to load the scanning data of file (ID: {ObjectId}): {Result}", request.Message.ObjectId, response.Result);
        }

        return new GetScanningDataPipelineResponse
        {
            Result = response.Result,
            ResponseMessage = response.ResponseMessage,
            ResponseKey = response.ResponseKey,
            Exception = response.Exception,
            ScanningData = response.ScanningData
        };
    }
}

/// <summary>
/// Picks the next healthy scan instance of the message's pool (the failover pool once the message uses it).
/// </summary>
internal sealed class GetScanInstanceWithLoadDataPipeline(IScanPoolLoadBalancerManager scanPoolLoadBalancerManager,
    IPipeline<GetScanInstanceHealthStatusQueryPipelineRequest, GetScanInstanceHealthStatusQueryPipelineResponse> healthStatusPipeline)
    : IPipeline<GetScanInstanceWithLoadDataPipelineRequest, GetScanInstanceWithLoadDataPipelineResponse>
{
    public async Task<GetScanInstanceWithLoadDataPipelineResponse> Handle(GetScanInstanceWithLoadDataPipelineRequest request, CancellationToken cancellationToken)
    {
        var message = request.Message;
        try
        {
            // The failover pool is used only when the message is marked as using it and actually
            // names one; otherwise the regular pool is used.
            var scanPoolId = message.IsUsingFailOverPool && message.FailOverScanPoolId is not null ? message.FailOverScanPoolId : message.ScanPoolId;
            // A missing load balancer throws an exception this method does not catch, so it
            // reaches the caller rather than becoming a Failure result.
            var loadBalancer = await scanPoolLoadBalancerManager.GetLoadBalancer(scanPoolId, cancellationToken)
                ?? throw new LoadBalancerNotFoundException($"No load balancer for scan pool {scanPoolId}");
            // The balancer receives the health pipeline as a callback, so each candidate is
            // checked while it is being chosen.
            var scanInstance = await loadBalancer.GetNextHealthyScanInstance(message.ObjectId,
                (instance, token) => healthStatusPipeline.Handle(new GetScanInstanceHealthStatusQueryPipelineRequest { ScanInstance = instance }, token),
                cancellationToken);
            return new GetScanInstanceWithLoadDataPipelineResponse { Result = HandlerResponse.ResultType.Success, ScanInstance = scanInstance };
        }
        catch (NoScanInstanceHealthInformationException ex)
        {
            // Missing health information is reported as Fatal, unlike an empty or exhausted pool,
            // which is reported as Failure.
            return new GetScanInstanceWithLoadDataPipelineResponse { Result = HandlerResponse.ResultType.Fatal, ResponseMessage = ex.Message, Exception = ex };
        }
        catch (Exception ex) when (ex is NoScanInstancesAvailableException or ScanPoolEmptyException)
        {
            return new GetScanInstanceWithLoadDataPipelineResponse { Result = HandlerResponse.ResultType.Failure, ResponseMessage = ex.Message, Exception = ex };
        }
    }
}

/// <summary>
/// Polls the scanning engine for the results of an initiated scan until it reports completion.
/// </summary>
internal sealed class GetScanResultsQueryHandler(IScanFactory scanFactory) : IRequestHandler<GetScanResultsQueryRequest, GetScanResultsQueryResponse>
{
    public async Task<GetScanResultsQueryResponse> Handle(GetScanResultsQueryRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A new scan object with a fresh progress handler is built for every query; no state
            // is kept between calls.
            var scan = scanFactory.GetScan(request.ScanRequest, request.ScanSettings, new ProgressHandler());
            // Only the data id and REST address are carried over; the null-forgiving operators
            // assume the initiation step set both.
            var result = await scan.GetScanResult(new InitScanResult
            {
                DataId = request.InitScanResult.DataId!,
                RestIp = request.InitScanResult.RestIp!
            }, cancellationToken);
            // The report is returned both as an object and as its Newtonsoft JSON text.
            return new GetScanResultsQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                CoreScanResultRest = result,
                CoreScanResultsString = Newtonsoft.Json.JsonConvert.SerializeObject(result)
            };
        }
        catch (HttpRequestException ex)
        {
            // HTTP failures are turned into a response by an extension that is also given the scan
            // request. Exceptions other than these two types propagate.
            return ex.HandleGetScanResultsQueryResponse(request.ScanRequest);
        }
        catch (TimeoutException ex)
        {
            return new GetScanResultsQueryResponse { Result = HandlerResponse.ResultType.Error, ResponseMessage = ex.Message, Exception = ex };
        }
    }
}

/// <summary>
/// Chooses the download handler for an object's download protocol and information type.
/// </summary>
internal sealed class DownloadHandlersFactory(IObjectDownloaderFactory objectDownloaderFactory, IFileApi fileApi, TimeProvider timeProvider)
    : IDownloadHandlersFactory
{
    public IDownloadHandler CreateDownloadHandler(DownloadObjectInformation downloadObjectInformation)
    {
        // The downloader is created before the handler type is chosen, so every handler receives
        // one.
        var objectDownloader = objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation);
        // The runtime type of the information selects the handler. The first matching arm wins,
        // and any other type falls back to the SDK handler.
        return downloadObjectInformation switch
        {
            RestNoSizeDownloadObjectInformation => new RestNoSizeDownloadHandler(objectDownloader, fileApi, timeProvider),
            RestNetworkCredentialsDownloadObjectInformation => new RestNetworkCredentialsDownloadHandler(objectDownloader),
            _ => new SdkDownloadHandler(objectDownloader)
        };
    }
}
