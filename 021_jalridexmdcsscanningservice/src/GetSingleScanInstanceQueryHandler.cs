/*
 * Looks up one scan instance by its ID through a cached provider and wraps it in a response with a
 * result type, message and message key. A missing, empty or whitespace ID and an ID the provider
 * returns null for both produce the same NotFound response, so callers cannot tell those cases
 * apart.
 */
namespace jalridex.mdcs.scanning.service;

internal sealed class GetSingleScanInstanceQueryRequest : IRequest<GetSingleScanInstanceQueryResponse>
{
	internal SingleScanInstanceFilter? SingleScanInstanceFilter { get; init; }
}

internal sealed class GetSingleScanInstanceQueryResponse : HandlerResponse
{
	internal ScanInstanceDto? ScanInstance { get; init; }
}

internal class GetSingleScanInstanceQueryHandler : IRequestHandler<GetSingleScanInstanceQueryRequest, GetSingleScanInstanceQueryResponse>
{
	private ICachedProvider<ScanInstanceDto> _scanInstanceCachedProvider;

	public GetSingleScanInstanceQueryHandler(ICachedProvider<ScanInstanceDto> scanInstanceCachedProvider)
	{
		_scanInstanceCachedProvider = scanInstanceCachedProvider;
	}

	public async Task<GetSingleScanInstanceQueryResponse> Handle(GetSingleScanInstanceQueryRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Testing the ID first means the provider is never called with a blank ID.
		if (string.IsNullOrWhiteSpace(request.SingleScanInstanceFilter?.ScanInstanceId))
		{
			return GetNotFoundResponse();
		}

		var entry = await _scanInstanceCachedProvider.GetById(request.SingleScanInstanceFilter?.ScanInstanceId, cancellationToken);
		if (entry == null)
		{
			return GetNotFoundResponse();
		}

		return new GetSingleScanInstanceQueryResponse
		{
			ScanInstance = entry,
			Result = ResultType.Success,
			ResponseMessage = "Successful request",
			ResponseKey = "REST_API_MSG_SUCCESS"
		};
	}

	/// <summary>
	/// Shared by both not-found paths; ScanInstance stays null in this response.
	/// </summary>
	private static GetSingleScanInstanceQueryResponse GetNotFoundResponse()
	{
		return new GetSingleScanInstanceQueryResponse
		{
			Result = ResultType.NotFound,
			ResponseMessage = "We were unable to retrieve the Scan Instance. It could not be found.",
			ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND"
		};
	}
}
