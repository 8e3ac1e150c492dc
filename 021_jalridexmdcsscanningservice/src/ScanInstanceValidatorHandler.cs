/*
 * Validates a scan instance before it is stored, stopping at the first failed check and returning
 * its key and message. The checks run in a fixed order: the referenced scan pool must exist, its
 * type must equal the instance type, no other instance in that pool may share the URL, a cloud
 * instance must point at the cloud host and pass a key query, and finally the status pipeline must
 * report Success. Failures found here are Warnings, while failures from the key query or the
 * status pipeline keep the result those calls returned.
 */
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class ScanInstanceValidatorRequest : IRequest<ScanInstanceValidatorResponse>
{
	internal required ScanInstanceDto ScanInstance { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class ScanInstanceValidatorResponse : HandlerResponse;

internal sealed class ScanInstanceValidatorHandler : IRequestHandler<ScanInstanceValidatorRequest, ScanInstanceValidatorResponse>
{
	private readonly IMediator _mediator;
	private readonly IGetScanInstanceStatusPipeline _getScanInstanceStatusPipeline;

	/// <summary>
	/// Host suffix used by IsCloudHost; a host must equal this value or be a subdomain of it.
	/// </summary>
	private const string CloudUrl = "metadefender.com";

	public ScanInstanceValidatorHandler(IMediator mediator, IGetScanInstanceStatusPipeline getScanInstanceStatusPipeline)
	{
		_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
		_getScanInstanceStatusPipeline = getScanInstanceStatusPipeline ?? throw new ArgumentNullException(nameof(getScanInstanceStatusPipeline));
	}

	public async Task<ScanInstanceValidatorResponse> Handle(ScanInstanceValidatorRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var scanPoolResponse = await _mediator.Send(new GetSingleScanPoolQueryRequest
		{
			SingleScanPoolFilter = new SingleScanPoolFilter
			{
				ScanPoolId = request.ScanInstance.ScanPoolId
			}
		}, cancellationToken);

		// A failed lookup and a Success with no pool are both treated as an invalid pool ID; the
		// import validator relies on this exact key to reassign the pool.
		if (scanPoolResponse.Result != ResultType.Success || scanPoolResponse.ScanPool is null)
		{
			return CreateError(
				"REST_API_MSG_VALIDATE_SCAN_INSTANCE_FAILED_INVALID_SCAN_POOL_ID",
				"We were unable to validate the provided Scan Instance because the provided Scan Pool ID is invalid.");
		}

		if (scanPoolResponse.ScanPool.ScanPoolType != request.ScanInstance.ScanInstanceType)
		{
			return CreateError(
				"REST_API_MSG_VALIDATE_SCAN_INSTANCE_FAILED_SCAN_POOL_TYPE_MISMATCH",
				"We were unable to validate the provided Scan Instance because the type does not match the Scan Pool type.");
		}
		if (scanPoolResponse.ScanPool.ScanInstances.Any(instance =>
			!string.Equals(instance.Id, request.ScanInstance.Id, StringComparison.OrdinalIgnoreCase) &&
			string.Equals(instance.Url, request.ScanInstance.Url, StringComparison.OrdinalIgnoreCase)))
		{
			return CreateError(
				"REST_API_MSG_VALIDATE_SCAN_INSTANCE_FAILED_CONFIGURATION_EXISTS",
				"We were unable to validate the provided Scan Instance because the configuration already exists.");
		}

		// The cloud checks come before the status pipeline, so a host mismatch returns before any
		// key or status request is sent.
		var validationResult = await ValidateMdCloudInstance(request.ScanInstance, cancellationToken);
		if (!validationResult.IsValid)
			return validationResult.Error!;

		var statusResult = await ValidateInstanceStatus(request.ScanInstance, cancellationToken);
		return statusResult.IsValid ?
			new ScanInstanceValidatorResponse { Result = ResultType.Success } :
			statusResult.Error!;
	}

	private async Task<ValidationResult> ValidateMdCloudInstance(ScanInstanceDto scanInstance, CancellationToken cancellationToken)
	{
		if (scanInstance.ScanInstanceType == ScanInstanceTypeDto.MDCloud)
		{
			// In development the host check is skipped, so any URL goes on to the key query.
			if (!EnvironmentVariable.IsDevelopment && !IsCloudHost(scanInstance.Url))
			{
				return new ValidationResult(false, CreateError(
						"REST_API_MSG_VALIDATE_SCAN_INSTANCE_FAILED_INVALID_ENDPOINT_URL",
						"We were unable to add the provided Scan Instance because the provided URL endpoint does not match the Scan Pool type."));
			}

			var apiKeyResponse = await _mediator.Send(new ValidateMdCloudApiKeyQueryRequest
			{
				ApiKey = scanInstance.ApiKey,
				Url = scanInstance.Url,
			}, cancellationToken);

			if (apiKeyResponse.Result != ResultType.Success)
			{
				return new ValidationResult(false, CreateErrorResponse(apiKeyResponse));
			}
		}

		return new ValidationResult(true, null);
	}

	private static bool IsCloudHost(string? url)
	{
		// A blank URL, a relative URL or one that does not parse is never treated as the cloud
		// host.
		if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
		{
			return false;
		}

		// IdnHost gives the ASCII form of an internationalised host, and trimming the trailing dot
		// lets a fully qualified "name." match. A host of "api." plus CloudUrl matches through the
		// dot test, while "x" plus CloudUrl, without the dot, does not.
		var host = uri.IdnHost.TrimEnd('.');
		return string.Equals(host, CloudUrl, StringComparison.OrdinalIgnoreCase)
			|| host.EndsWith("." + CloudUrl, StringComparison.OrdinalIgnoreCase);
	}

	private async Task<ValidationResult> ValidateInstanceStatus(ScanInstanceDto scanInstance, CancellationToken cancellationToken)
	{
		// The pipeline is called directly rather than through the mediator; only its result type
		// decides whether the instance is valid.
		var statusResult = await _getScanInstanceStatusPipeline.Handle(
			new GetScanInstanceStatusRequest()
			{
				ScanInstanceUrl = scanInstance.Url,
				ScanInstanceType = scanInstance.ScanInstanceType,
				ApiKey = scanInstance.ApiKey,
			}, cancellationToken);

		return statusResult.Result != ResultType.Success ?
			new ValidationResult(false, CreateErrorResponse(statusResult)) :
			new ValidationResult(true, null);
	}

	/// <summary>
	/// Copies the failing response's own result, so an Error and its exception reach the caller
	/// unchanged.
	/// </summary>
	private static ScanInstanceValidatorResponse CreateErrorResponse(HandlerResponse response)
	{
		return new ScanInstanceValidatorResponse
		{
			Result = response.Result,
			ResponseMessage = response.ResponseMessage,
			ResponseKey = response.ResponseKey,
			Exception = response.Exception,
			ResponseMessageParams = response.ResponseMessageParams
		};
	}

	/// <summary>
	/// Always returns a Warning; a null parameter map becomes an empty dictionary, so
	/// ResponseMessageParams is never null here.
	/// </summary>
	private static ScanInstanceValidatorResponse CreateError(string key, string message, Dictionary<string, string>? parameters = null)
	{
		return new ScanInstanceValidatorResponse
		{
			Result = ResultType.Warning,
			ResponseKey = key,
			ResponseMessage = message,
			ResponseMessageParams = parameters ?? new Dictionary<string, string>()
		};
	}

	/// <summary>
	/// Pairs a pass or fail flag with the response to return on failure; callers read Error only
	/// when IsValid is false.
	/// </summary>
	[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for internal helper classes")]
	private class ValidationResult
	{
		public ValidationResult(bool isValid, ScanInstanceValidatorResponse? error)
		{
			IsValid = isValid;
			Error = error;
		}

		public bool IsValid { get; }
		public ScanInstanceValidatorResponse? Error { get; }
	}

	[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for internal helper classes")]
	private sealed class ValidationResult<T> : ValidationResult
	{
		public ValidationResult(bool isValid, ScanInstanceValidatorResponse? error, T? value)
			: base(isValid, error)
		{
			Value = value;
		}

		public T? Value { get; }
	}
}
