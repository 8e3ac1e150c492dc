/*
 * Checks whether a scan instance can be reached and used by sending one or two validation requests
 * through the mediator, then copying the result, key and message of the last one into a single
 * status response. The request type picks the path: cloud instances get only an API key check,
 * while other types get a connection check first and then, when a key is supplied, a
 * key-and-license check. Each private helper maps its own mediator response onto the shared
 * response shape and drops any other fields.
 */
namespace jalridex.mdcs.scanning.service;

internal sealed class GetScanInstanceStatusRequest :
	IRequest<GetScanInstanceStatusResponse>
{
	public required string ScanInstanceUrl { get; init; }
	public required ScanInstanceTypeDto ScanInstanceType { get; init; }
	/// <summary>
	/// Optional; a null or whitespace key means a non-cloud instance is checked for connectivity
	/// only.
	/// </summary>
	public string? ApiKey { get; init; }
}

internal sealed class GetScanInstanceStatusResponse :
	HandlerResponse;

internal class GetScanInstanceStatusPipeline : IGetScanInstanceStatusPipeline
{
	private readonly IMediator _mediator;

	public GetScanInstanceStatusPipeline(IMediator mediator)
	{
		_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
	}

	public async Task<GetScanInstanceStatusResponse> Handle(GetScanInstanceStatusRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// For the cloud type the connection check is skipped entirely and only the key request is
		// sent.
		if (request.ScanInstanceType == ScanInstanceTypeDto.MDCloud)
		{
			return await ValidateMdCloudApikey(
				request.ScanInstanceUrl,
				request.ApiKey!,
				cancellationToken);
		}

		var result = await ValidateMdCoreConnection(request.ScanInstanceUrl, cancellationToken);

		// Only a Warning from the connection check stops here; any other result, Error included,
		// is replaced by the key-and-license outcome when a non-blank key is given. With no key,
		// the connection result is returned as it is.
		if(result.Result != HandlerResponse.ResultType.Warning
			&& !string.IsNullOrWhiteSpace(request.ApiKey))
		{

			result = await ValidateMdCoreApikeyAndLicense(
				request.ScanInstanceUrl,
				request.ApiKey!,
				cancellationToken);
		}
		return result;
	}

	private async Task<GetScanInstanceStatusResponse> ValidateMdCoreConnection(
		string mdCoreUrl,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var response = await _mediator.Send(
			new ValidateMdCoreConnectionRequest { MdCoreUrl = mdCoreUrl },
			cancellationToken);

		return new GetScanInstanceStatusResponse
		{
			Result = response.Result,
			ResponseKey = response.ResponseKey,
			ResponseMessage = response.ResponseMessage
		};
	}

	private async Task<GetScanInstanceStatusResponse> ValidateMdCoreApikeyAndLicense(
		string mdCoreUrl,
		string mdCoreApikey,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var response = await _mediator.Send(
			new ValidateMdCoreApikeyAndLicenseRequest
			{
				MdCoreUrl = mdCoreUrl,
				ApiKey = mdCoreApikey,
			},
			cancellationToken);

		return new GetScanInstanceStatusResponse
		{
			Result = response.Result,
			ResponseKey = response.ResponseKey,
			ResponseMessage = response.ResponseMessage
		};
	}

	private async Task<GetScanInstanceStatusResponse> ValidateMdCloudApikey(
		string mdCloudUrl,
		string mdCloudApikey,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var response = await _mediator.Send(
			new ValidateMdCloudApikeyRequest
			{
				Url = mdCloudUrl,
				ApiKey = mdCloudApikey,
			},
			cancellationToken);

		return new GetScanInstanceStatusResponse
		{
			Result = response.Result,
			ResponseKey = response.ResponseKey,
			ResponseMessage = response.ResponseMessage
		};
	}
}
