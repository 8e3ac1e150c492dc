/*
 * Answers a query for scan instances by reading them from the repository and converting each to a
 * DTO. The pool filter decides whether all instances or one pool's instances are read. The
 * response always reports success, including when the list is empty.
 */
namespace jalridex.mdcs.scanning.service;

internal sealed class GetMultipleScanInstancesQueryRequest : IRequest<GetMultipleScanInstancesQueryResponse>
{
	internal MultipleScanInstancesFilter? MultipleScanInstancesFilter { get; init; }
}

internal sealed class GetMultipleScanInstancesQueryResponse : HandlerResponse
{
	internal IEnumerable<ScanInstanceDto>? ScanInstances { get; init; }
}

/// <summary>
/// Lists the scan instances of one pool, or all of them when the filter names no pool.
/// </summary>
internal sealed class GetMultipleScanInstancesQueryHandler(IScanInstanceRepository scanInstanceRepository)
	: IRequestHandler<GetMultipleScanInstancesQueryRequest, GetMultipleScanInstancesQueryResponse>
{
	public async Task<GetMultipleScanInstancesQueryResponse> Handle(GetMultipleScanInstancesQueryRequest request, CancellationToken cancellationToken)
	{
		var scanPoolId = request.MultipleScanInstancesFilter?.ScanPoolId;
		// A missing filter, a null id and a blank id all select every instance.
		var scanInstances = string.IsNullOrWhiteSpace(scanPoolId)
			? await scanInstanceRepository.GetAll(cancellationToken)
			: await scanInstanceRepository.GetAllByScanPoolId(scanPoolId, cancellationToken);

		return new GetMultipleScanInstancesQueryResponse
		{
			ScanInstances = scanInstances.Select(scanInstance => scanInstance.ConvertToDto()).ToList(),
			Result = ResultType.Success,
			ResponseMessage = "Successful request",
			ResponseKey = "REST_API_MSG_SUCCESS"
		};
	}
}
