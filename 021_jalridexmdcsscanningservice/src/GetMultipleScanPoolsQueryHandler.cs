/*
 * Answers a query for every scan pool by loading all pools from the repository, then, for each
 * pool, sending a separate mediator query for the scan instances whose pool id matches and
 * converting the pool and its instances into a DTO. A pool is left out of the response when its
 * instance query returns null, a non-success result or null instances. The response is still
 * marked successful once the loop finishes, even if some or all pools were skipped.
 */
using jalridex.mdcs.common;

using MediatR;
namespace jalridex.mdcs.scanning.service;

internal sealed class GetMultipleScanPoolsQueryHandler : IRequestHandler<GetMultipleScanPoolsQueryRequest, GetMultipleScanPoolsQueryResponse>
{
    private readonly IScanPoolRepository _scanPoolRepository;
    private readonly IMediator _mediator;
    public GetMultipleScanPoolsQueryHandler(IScanPoolRepository scanPoolRepository,
        IMediator mediator)
    {
        _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    }


    public async Task<GetMultipleScanPoolsQueryResponse> Handle(GetMultipleScanPoolsQueryRequest request, CancellationToken cancellationToken)
    {
        // Stops before touching the repository if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var results = await _scanPoolRepository.GetAll(cancellationToken);

        var response = new GetMultipleScanPoolsQueryResponse
        {
            ScanPools = [.. await GetMultipleScanPools(results, cancellationToken)]
        };

        response.Result = HandlerResponse.ResultType.Success;
        response.ResponseMessage = "Successful request";
        response.ResponseKey = "REST_API_MSG_SUCCESS";

        return response;
    }

    private async Task<IEnumerable<ScanPoolDto>> GetMultipleScanPools(IEnumerable<ScanPool> scanPools, CancellationToken cancellationToken)
    {
        var result = new List<ScanPoolDto>();
        // Each pool costs one mediator round trip, awaited in turn, so three pools mean three
        // instance queries run one after another.
        foreach (var scanPool in scanPools)
        {
            // Get all of the scan instances that belong to that scan pool.
            var getScanInstanceResult = await _mediator.Send(new GetMultipleScanInstancesQueryRequest
            {
                MultipleScanInstancesFilter = new MultipleScanInstancesFilter()
                {
                    ScanPoolId = scanPool.Id
                }
            }, cancellationToken);

            if (getScanInstanceResult is null ||
                getScanInstanceResult.Result != HandlerResponse.ResultType.Success ||
                getScanInstanceResult.ScanInstances is null)
            {
                continue;
            }

            result.Add(ScanPoolConverter.ConvertToDto(scanPool, getScanInstanceResult.ScanInstances));
        }
        return result;
    }
}
