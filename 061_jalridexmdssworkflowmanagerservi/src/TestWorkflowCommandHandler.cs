/*
 * Tests a set of rules against every scan instance of a scan pool, and then against those of an
 * optional failover pool. For each instance it publishes a test event on the event bus and awaits
 * the RPC reply. Instances are tried one at a time, in the order the pool lists them. The first
 * non-OK reply stops the run, and its result, key and message become the response. The primary
 * pool is fully tested before the failover pool is even looked up. A missing pool, or one whose
 * instance list is null, gives FAILED with the pool-not-found key.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class TestWorkflowCommandRequest : IRequest<TestWorkflowCommandResponse>
{
    internal required string ScanPoolId { get; init; }
    internal required IEnumerable<string> Rules { get; init; }
    internal string? UserAgent { get; init; }
    internal string? FailOverScanPoolId { get; init; }
}

internal class TestWorkflowCommandHandler : IRequestHandler<TestWorkflowCommandRequest, TestWorkflowCommandResponse>
{
    private IEventBusService _eventBusService;
    private IEventBusTenantProvider _eventBusTenantProvider;
    private IReadCachedProvider<ScanPoolDto> _scanPoolCachedProvider;

    public TestWorkflowCommandHandler(IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider, IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _scanPoolCachedProvider = scanPoolCachedProvider;
    }

    public async Task<TestWorkflowCommandResponse> Handle(TestWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanPool = await _scanPoolCachedProvider.GetById(request.ScanPoolId, cancellationToken);
        // A missing pool and a null instance list are treated alike. An empty list skips the loop
        // and counts as success.
        if (scanPool?.ScanInstances == null)
        {
            return new TestWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "We were unable to retrieve the Scan Pool. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND"
            };
        }

        foreach (var scanInstance in scanPool.ScanInstances)
        {
            var scanInstanceTestResponse = await GetScanInstanceTestResponse(request, scanInstance, cancellationToken);
            if (scanInstanceTestResponse.Result != RpcResponse.ResultType.OK)
            {
                // Only the primary pool logs the failing instance URL; failover failures return
                // without logging.
                Log.Error("Testing workflow for scan instance ({ScanInstanceUrl}) failed", scanInstance.Url);
                return GetResponse(scanInstanceTestResponse);
            }
        }

        // A failover id that is null, empty or only whitespace is treated as absent, and the
        // failover test is skipped.
        if (!string.IsNullOrWhiteSpace(request.FailOverScanPoolId))
        {
            // The tuple's response is non-null only when isSuccessful is false, so it is read only
            // on that path.
            var (isSuccessful, response) = await TestFailoverScanPool(request, cancellationToken);
            if (!isSuccessful)
            {
                return response;
            }
        }
        
        return new TestWorkflowCommandResponse()
        {
            Result = HandlerResponse.ResultType.OK,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
    
    private async Task<(bool isSuccessful, TestWorkflowCommandResponse? response)> TestFailoverScanPool(TestWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        var scanPool = await _scanPoolCachedProvider.GetById(request.FailOverScanPoolId ?? string.Empty, cancellationToken);
        if (scanPool?.ScanInstances == null)
        {
            return (false, new TestWorkflowCommandResponse()
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "We were unable to retrieve the Scan Pool. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND"
            });
        }

        foreach (var scanInstance in scanPool.ScanInstances)
        {
            var scanInstanceTestResponse = await GetScanInstanceTestResponse(request, scanInstance, cancellationToken);
            if (scanInstanceTestResponse.Result != RpcResponse.ResultType.OK)
            {
                // The first failing failover instance ends the loop, so later instances are not
                // tested.
                return (false, GetResponse(scanInstanceTestResponse));
            }
        }
        
        return (true, null);
    }

    /// <summary>
    /// Instances are told apart only by ScanInstanceType; Cloud sets both the cloud flag and the
    /// rule filtering.
    /// </summary>
    private async Task<RpcResponse> GetScanInstanceTestResponse(TestWorkflowCommandRequest request, ScanInstanceDto scanInstance, CancellationToken cancellationToken)
    {
        return await _eventBusService.PublishTestScanInstanceEvent(new TestScanInstanceEvent
        {
            Url = scanInstance.Url,
            ApiKey = scanInstance.ApiKey,
            Rules = scanInstance.ScanInstanceType == ScanInstanceTypeDto.Cloud
                ? request.Rules.Where(r => !string.Equals(r, "sandbox", StringComparison.Ordinal))
                : request.Rules,
            UserAgent = request.UserAgent,
            IsCloudInstance = scanInstance.ScanInstanceType == ScanInstanceTypeDto.Cloud,
            Timeout = TimeSpan.FromSeconds(30),
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    private static TestWorkflowCommandResponse GetResponse(RpcResponse scanInstanceTestResponse)
    {
        return new TestWorkflowCommandResponse()
        {
            Result = (HandlerResponse.ResultType)scanInstanceTestResponse.Result,
            ResponseKey = scanInstanceTestResponse.ResponseKey,
            ResponseMessage = scanInstanceTestResponse.ResponseMessage
        };
    }
}
