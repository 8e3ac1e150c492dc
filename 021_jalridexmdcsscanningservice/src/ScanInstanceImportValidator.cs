/*
 * Runs an imported scan instance through the regular scan instance validator. When the only
 * problem is an unknown scan pool ID, it moves the instance to the default pool of the matching
 * type. Any other failure, a missing pool list or no suitable default pool returns the validator's
 * key and message instead.
 */
using System.Linq;

namespace jalridex.mdcs.scanning.service;

internal sealed class ScanInstanceImportValidatorRequest : IRequest<ScanInstanceImportValidatorResponse>
{
	public required ScanInstance ScanInstance { get; init; }
}

internal sealed class ScanInstanceImportValidatorResponse : HandlerResponse
{
	public ScanInstance? ScanInstance { get; init; }
}

internal class ScanInstanceImportValidator : IRequestHandler<ScanInstanceImportValidatorRequest, ScanInstanceImportValidatorResponse>
{
	private readonly IMediator _mediator;

	public ScanInstanceImportValidator(
		IMediator mediator
		)
	{
		_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
	}

	public async Task<ScanInstanceImportValidatorResponse> Handle(ScanInstanceImportValidatorRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var response = await _mediator.Send(new ScanInstanceValidatorRequest
		{
			ScanInstance = ScanInstanceConverter.ConvertToDto(request.ScanInstance)
		}, cancellationToken);

		// On success the imported instance is returned unchanged, and no pool list is fetched.
		if (response.Result == ResultType.Success)
		{
			return new ScanInstanceImportValidatorResponse
			{
				Result = ResultType.Success,
				ScanInstance = request.ScanInstance,
			};
		}

		// Reached only after a failed validation; the pool list is fetched whatever the failure
		// was. A null list turns any failure into a Warning with the original key and message.
		var defaultScanPoolsResponse = await _mediator.Send(new GetMultipleScanPoolsQueryRequest(), cancellationToken);
		if (defaultScanPoolsResponse.ScanPools is null)
		{
			return new ScanInstanceImportValidatorResponse
			{
				Result = ResultType.Warning,
				ResponseKey = response.ResponseKey,
				ResponseMessage = response.ResponseMessage
			};
		}

		// This key is the one ScanInstanceValidatorHandler returns when the pool lookup fails, so
		// only that failure leads to reassignment.
		if (response.ResponseKey == "REST_API_MSG_VALIDATE_SCAN_INSTANCE_FAILED_INVALID_SCAN_POOL_ID")
		{
			// The two enum types are compared by numeric value, so a ScanInstanceType whose value
			// is 2 only matches a pool type whose value is also 2. The first default pool that
			// matches wins.
			var scanPool = defaultScanPoolsResponse.ScanPools
				.FirstOrDefault(e => e.IsDefault && (int)e.ScanPoolType == (int)request.ScanInstance.ScanInstanceType);

			if (scanPool == null)
			{
				return new ScanInstanceImportValidatorResponse
				{
					Result = ResultType.Warning,
					ResponseKey = response.ResponseKey,
					ResponseMessage = response.ResponseMessage
				};
			}

			// A new ScanInstance is built so that only ScanPoolId changes; every other field
			// listed is copied from the import.
			return new ScanInstanceImportValidatorResponse
			{
				Result = ResultType.Success,
				ScanInstance = new ScanInstance
				{
					Id = request.ScanInstance.Id,
					ScanPoolId = scanPool.Id,
					Url = request.ScanInstance.Url,
					Timeout = request.ScanInstance.Timeout,
					ScanInstanceType = request.ScanInstance.ScanInstanceType,
					ApiKey = request.ScanInstance.ApiKey
				}
			};
		}

		// Any other failure passes through with its original result type.
		return new ScanInstanceImportValidatorResponse
		{
			Result = response.Result,
			ResponseKey = response.ResponseKey,
			ResponseMessage = response.ResponseMessage
		};
	}
}
