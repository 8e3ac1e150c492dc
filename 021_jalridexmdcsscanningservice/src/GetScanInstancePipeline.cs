/*
 * Chooses a scan instance for a file that is ready for scanning, through a pool's load balancer,
 * moving to a failover pool when the first pool cannot serve. The failover state lives on the
 * incoming event message, which GetScanInstance mutates, so later calls with the same message go
 * straight to the failover pool. Handle turns exceptions into responses: the two pool-exhaustion
 * exceptions become Failure, and anything else becomes Error.
 */
using System.Diagnostics;
using jalridex.mdcs.common;
using jalridex.mdss.optel;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Pipeline for getting an available scan instance from the load balancer
/// </summary>
internal sealed class GetScanInstancePipeline : IPipeline<GetScanInstancePipelineRequest, GetScanInstancePipelineResponse>
{
    #region Fields

    /// <summary>
    /// Hands out the load balancer for a given scan pool Id; every selection goes through it.
    /// </summary>
    private readonly IScanPoolLoadBalancerManager _scanPoolLoadBalancerManager;
    private readonly ITraceService _traceService;

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public GetScanInstancePipeline(IScanPoolLoadBalancerManager scanPoolLoadBalancerManager, ITraceService traceService)
    {
        // Both dependencies are checked here, so a missing one fails at construction rather than
        // on the first message.
        _scanPoolLoadBalancerManager = scanPoolLoadBalancerManager ?? throw new ArgumentNullException(nameof(scanPoolLoadBalancerManager));
        _traceService = traceService ?? throw new ArgumentNullException(nameof(traceService));
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Processes the <paramref name="request"/> and returns a response
    /// </summary>
    /// <param name="request">Request used to process the pipeline</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the pipeline</returns>
    public async Task<GetScanInstancePipelineResponse> Handle(GetScanInstancePipelineRequest request, CancellationToken cancellationToken)
    {
        // Only this check is outside the try. A cancellation raised later inside GetScanInstance
        // is caught by the general catch and returned as Error.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var scanInstance = await GetScanInstance(request.Message, cancellationToken);
            return new GetScanInstancePipelineResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ScanInstance = scanInstance
            };
        }
        catch (NoScanInstancesAvailableException ex)
        {
            // Raised when the failover pool has no available instance; logged as a warning and
            // reported as Failure.
            Serilog.Log.Warning(ex, "No scan instances available for file (ID: {ObjectId})", request.Message.ObjectId);
            return new GetScanInstancePipelineResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "No scan instances available",
                Exception = ex
            };
        }
        catch (ScanPoolEmptyException ex)
        {
            // Caught separately from the general case so an empty pool is logged as an error but
            // still reported as Failure rather than Error.
            Serilog.Log.Error(ex, "Scan pool is empty for file (ID: {ObjectId})", request.Message.ObjectId);
            return new GetScanInstancePipelineResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "Scan pool is empty",
                Exception = ex
            };
        }
        catch (Exception ex)
        {
            // Any other exception becomes the Error result type, which callers can tell apart from
            // the two Failure cases above.
            Serilog.Log.Error(ex, "Unexpected error while getting scan instance for file (ID: {ObjectId})", request.Message.ObjectId);
            return new GetScanInstancePipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unexpected error while getting scan instance",
                Exception = ex
            };
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Three paths. With no failover pool configured, it picks from the primary pool. With one
    /// configured but not yet in use, it switches to failover only if every primary instance is
    /// unavailable. Once in use, the failover pool is the only source.
    /// </summary>
    private async Task<ScanInstanceDto> GetScanInstance(ObjectReadyForScanEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The span is disposed when the method returns, so it covers the pool lookups and the
        // selection on every path.
        using var tracer = _traceService.StartActiveSpan($"{nameof(GetScanInstance)}", ActivityKind.Server);

        if (message.FailOverScanPoolId is null)
        {
            var loadBalancer = await _scanPoolLoadBalancerManager.GetLoadBalancer(message.ScanPoolId, cancellationToken);
            return await loadBalancer.GetNextAvailableScanInstance(message.ObjectId, cancellationToken);
        }

        if (!message.IsUsingFailOverPool)
        {
            var loadBalancer = await _scanPoolLoadBalancerManager.GetLoadBalancer(message.ScanPoolId, cancellationToken);

            var isScanPoolUnavailable = await loadBalancer.AllScanInstancesAreUnavailable(cancellationToken);
            if (isScanPoolUnavailable)
            {
                // Written onto the message itself; RetryCount restarts at 0 so retries are counted
                // afresh against the failover pool.
                message.IsUsingFailOverPool = true;
                message.RetryCount = 0;
                
                loadBalancer = await _scanPoolLoadBalancerManager.GetLoadBalancer(message.FailOverScanPoolId, cancellationToken);
                
                Serilog.Log.Warning("None of the scan instances in the initial pool were available to scan file (ID: {FileId}). Trying to scan with FailOver scan pool.", message.ObjectId);                
            }
            // Picks from whichever load balancer is current: the primary when it still has
            // available instances, otherwise the failover one just fetched.
            return await loadBalancer.GetNextAvailableScanInstance(message.ObjectId, cancellationToken);
        }
        else
        {
            var loadBalancer = await _scanPoolLoadBalancerManager.GetLoadBalancer(message.FailOverScanPoolId, cancellationToken);

            var isScanPoolUnavailable = await loadBalancer.AllScanInstancesAreUnavailable(cancellationToken);
            if (isScanPoolUnavailable)
            {
                // There is no further pool to fall back to, so exhaustion is thrown and Handle
                // reports it as Failure.
                throw new NoScanInstancesAvailableException($"No scan instance available");
            }

            var availableScanInstance = await loadBalancer.GetNextAvailableScanInstance(message.ObjectId, cancellationToken);
            return availableScanInstance;
        }
    }
    #endregion
}
