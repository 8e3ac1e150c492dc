/*
 * Decides whether one scan instance may take more work, using a health snapshot read from a hash
 * cache under the key "ScanInstanceHealthStatus-" followed by the instance Id. Instances of the
 * cloud scan type skip every check and succeed at once. For the rest, the checks run in a fixed
 * order, and the first one that fails decides the response. A missing snapshot gives NotFound, a
 * bad license gives Failure, and an aggregate queue at or over the threshold gives a rate-limit
 * Failure. After that, each per-node stat is checked for its own queue and has its disk and memory
 * logged. Cancellation propagates to the caller, while any other exception becomes a Failure
 * response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Pipeline for getting the health status of a scan instance
/// </summary>
public sealed class GetScanInstanceHealthStatusQueryPipeline : IPipeline<GetScanInstanceHealthStatusQueryPipelineRequest, GetScanInstanceHealthStatusQueryPipelineResponse>
{
    #region Fields

    /// <summary>
    /// Source of the hash cache service; a fresh hash service is created from it on every Handle
    /// call rather than held in a field.
    /// </summary>
    private readonly ICacheServiceFactory _cacheServiceFactory;

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public GetScanInstanceHealthStatusQueryPipeline(ICacheServiceFactory cacheServiceFactory)
    {
        _cacheServiceFactory = cacheServiceFactory;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Processes the <paramref name="request"/> and returns a response
    /// </summary>
    /// <param name="request">Request used to process the pipeline</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the pipeline</returns>
    public async Task<GetScanInstanceHealthStatusQueryPipelineResponse> Handle(GetScanInstanceHealthStatusQueryPipelineRequest request, CancellationToken cancellationToken)
    {
        // Sits outside the try block, so a token already cancelled throws to the caller before any
        // cache work.
        cancellationToken.ThrowIfCancellationRequested();

        // Cloud-type instances return Success without touching the cache, so they never get
        // NotFound, license or queue failures.
        if (request.ScanInstance.ScanInstanceType == ScanInstanceTypeDto.MetaDefenderScanCloud)
        {
            return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.Success };
        }

        try
        {
            var hashService = _cacheServiceFactory.CreateHashService();
            // For an instance with Id "abc" the key is "ScanInstanceHealthStatus-abc"; a null
            // result is treated as no snapshot and reported as NotFound.
            var scanInstanceHealthStatus = await hashService.Get<ScanInstanceHealthStatus>($"ScanInstanceHealthStatus-{request.ScanInstance.Id}", cancellationToken);

            if (scanInstanceHealthStatus is null)
            {
                Log.Error("Scan instance {ScanInstanceUrl} health status is not found", request.ScanInstance.Url);
                return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.NotFound };
            }
            // The license check runs before both queue checks, so an overloaded instance with a
            // bad license reports the license error, not the rate limit.
            var validationResponse = CheckLicenseOnMdCore(request, scanInstanceHealthStatus);
            if (validationResponse.Result != HandlerResponse.ResultType.Success)
                return validationResponse;

            // When ScanQueue is null, this log is skipped, and the threshold test below is false
            // too, because the null-conditional comparison yields false instead of throwing.
            if (scanInstanceHealthStatus.ScanQueue is not null)
            {
                Log.Information("Scan instance {ScanInstanceUrl} files in queue {CurrentThreshold}",
                    request.ScanInstance.Url, scanInstanceHealthStatus.ScanQueue.NumberInQueue);
            }

            // Common scan queue check logic
            if (scanInstanceHealthStatus.ScanQueue?.NumberInQueue >= EnvironmentVariable.ScanInstanceQueueThreshold)
            {
                Log.Warning("Scan instance {ScanInstanceUrl} files in queue {CurrentThreshold}", request.ScanInstance.Url, scanInstanceHealthStatus.ScanQueue.NumberInQueue);
                // Reaching the threshold counts as overloaded: with a threshold of 100, exactly
                // 100 queued files already fails with the too-many-requests key.
                return new GetScanInstanceHealthStatusQueryPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseMessage = "Scan Instance rate limit occurred.",
                    ResponseKey = "REST_API_MSG_TOO_MANY_REQUESTS"
                };
            }

            // No per-node stats means the aggregate checks above are all that apply, so the
            // instance is healthy.
            if (scanInstanceHealthStatus.Stats is null)
            {
                return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.Success };
            }

            foreach (var stat in scanInstanceHealthStatus.Stats)
            {
                // Only a stat whose Address equals the instance URL, ignoring case, can trip the
                // queue limit. The disk and memory checks below still run for every stat, whatever
                // its address.
                if (stat.ScanQueue >= EnvironmentVariable.ScanInstanceQueueThreshold && string.Equals(request.ScanInstance.Url, stat.Address, StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Information("Scan instance {ScanInstanceUrl} files in queue {CurrentThreshold}",
                        request.ScanInstance.Url, stat.ScanQueue);
                    return new GetScanInstanceHealthStatusQueryPipelineResponse
                    {
                        Result = HandlerResponse.ResultType.Failure,
                        ResponseMessage = "Scan Instance rate limit occurred.",
                        ResponseKey = "REST_API_MSG_TOO_MANY_REQUESTS"
                    };
                }

                // Checked once per stat in order, so stats earlier in the list have their disk and
                // memory logged even when a later one hits the queue limit.
                validationResponse = CheckMdCoreDiskSpace(request, stat);
                if (validationResponse.Result != HandlerResponse.ResultType.Success)
                    return validationResponse;
                // The memory check only writes logs and returns nothing, so low memory never
                // blocks the instance.
                CheckMemoryMdCore(request, stat);
            }

            return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.Success };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cache or data errors land here and become a Failure that carries the exception; the
            // filter lets OperationCanceledException propagate instead.
            Log.Error(ex, "Failed to get scan instance health status");

            return new GetScanInstanceHealthStatusQueryPipelineResponse 
            { 
                Result = HandlerResponse.ResultType.Failure, 
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                Exception = ex
            };
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Logs memory pressure for one stat. A non-positive TotalMem is logged as an error and returns
    /// before the division.
    /// </summary>
    private static void CheckMemoryMdCore(GetScanInstanceHealthStatusQueryPipelineRequest request, Status status)
    {
        if (status.TotalMem <= 0)
        {
            Log.Error("No memory on scanInstance {ScanInstanceUrl}.", request.ScanInstance.Url);
            return;
        }

        // The cast gives a floating-point ratio: 1,500 available of 8,000 total gives 18.75, which
        // is at or below 20 and logs a warning.
        var freeMemoryPercentage = (double)status.AvailableMem / status.TotalMem * 100;
        if (freeMemoryPercentage <= 20)
        {
            Log.Warning("Low memory on scanInstance {ScanInstanceUrl}." +
                        $"There is a total of {status.AvailableMem} memory available " +
                        $"from {status.TotalMem} memory", request.ScanInstance.Url);
        }
    }

    private static GetScanInstanceHealthStatusQueryPipelineResponse CheckMdCoreDiskSpace(GetScanInstanceHealthStatusQueryPipelineRequest request, Status status)
    {
        if (status.TotalDiskSpace <= 0)
        {
            Log.Error("Total disk space on scanInstance {ScanInstanceUrl} is 0", request.ScanInstance.Url);
        }

        var freeDiskSpacePercentage = (double)status.FreeDiskSpace / status.TotalDiskSpace * 100;

        // Only the first part is a plain literal, so {ScanInstanceUrl} stays a structured
        // property, while the two interpolated byte counts are baked into the message text.
        var logMessage = "Low disk space on scanInstance {ScanInstanceUrl}." +
                         $"There is a total of {status.FreeDiskSpace} bytes available " +
                         $"from {status.TotalDiskSpace} bytes";

        if (freeDiskSpacePercentage <= 5)
        {
            Log.Warning(logMessage, request.ScanInstance.Url);
        }

        if (freeDiskSpacePercentage <= 20)
        {
            Log.Warning(logMessage, request.ScanInstance.Url);
        }

        return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.Success };
    }

    /// <summary>
    /// A null LicenseStatus passes. Otherwise its Status must equal "ok" ignoring case, so "OK"
    /// passes, while a null or any other Status fails with the license error key.
    /// </summary>
    private static GetScanInstanceHealthStatusQueryPipelineResponse CheckLicenseOnMdCore(GetScanInstanceHealthStatusQueryPipelineRequest request,
        ScanInstanceHealthStatus scanInstanceHealthStatus)
    {
        if (scanInstanceHealthStatus.LicenseStatus is not null && !string.Equals(scanInstanceHealthStatus.LicenseStatus.Status, "ok", StringComparison.InvariantCultureIgnoreCase))
        {
            Log.Error("Scan instance {ScanInstanceUrl} license status is not OK", request.ScanInstance.Url);
            return new GetScanInstanceHealthStatusQueryPipelineResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "Scan Instance license is invalid.",
                ResponseKey = "REST_API_MSG_LICENSE_ERROR",
                Exception = new Exception($"Scan instance {request.ScanInstance.Url} license status is not OK")
            };
        }

        return new GetScanInstanceHealthStatusQueryPipelineResponse { Result = HandlerResponse.ResultType.Success };
    }
    #endregion
}
