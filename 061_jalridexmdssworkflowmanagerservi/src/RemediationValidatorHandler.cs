/*
 * Decides whether a remediation of a given type may be enabled on a workflow, answering a MediatR
 * request with an Ok or Error response. It returns Ok at once when no type is given or the
 * remediation is not explicitly enabled. Otherwise it loads the workflow from a cached provider
 * and rejects a missing workflow. A switch on the type then picks a per-type check, and only that
 * result gets the workflowId and remediation message parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class RemediationValidatorHandler(ICachedProviderFactory cachedProviderFactory) : IRequestHandler<RemediationValidatorRequest, RemediationValidatorResponse>
{
	/// <summary>
	/// Built once per handler instance from the factory; every Handle call reads workflows through
	/// this provider.
	/// </summary>
	private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider =
		cachedProviderFactory.CreateWorkflowCachedProvider();

	public async Task<RemediationValidatorResponse> Handle(RemediationValidatorRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// With no type there is nothing type-specific to check, so the update passes.
		if (request.Type is null)
		{
			return CreateSuccessfulResponse();
		}

		// Both null and false pass, so turning a remediation off or leaving its state unspecified
		// is never rejected here.
		if (request.IsEnabled != true)
		{
			return CreateSuccessfulResponse();
		}

		var workflow = await _workflowCachedProvider.GetById(request.WorkflowId, cancellationToken);

		// A workflow that exists but uses NoScan with no supported technologies is reported the
		// same way as a missing one.
		if (workflow is null || (workflow.ScanProcessFlow == ScanProcessFlowDto.NoScan && workflow.WorkflowSupportedTechnologies is null))
		{
			return CreateErrorResponse("REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND", "We were unable to retrieve the workflow. It could not be found.");
		}

		var response = GetValidationResponse(request, workflow);
		response.ResponseMessageParams.Add("workflowId", request.WorkflowId);
		// Type is known to be non-null here because of the first guard, so ToString yields the
		// enum member name.
		response.ResponseMessageParams.Add("remediation", request.Type.ToString()!);
		return response;
	}

	private static RemediationValidatorResponse GetValidationResponse(
		RemediationValidatorRequest request,
		WorkflowCacheDto workflow)
	{
		// Only DeepCdr, StoreMetadefender and StoreLocal have real checks; every other listed type
		// and any unlisted value falls through to Ok.
		return request.Type switch
		{
			RemediationType.DeepCdr => workflow.WorkflowSupportedTechnologies is null
				? CreateErrorResponse("REST_API_MSG_DEEP_CDR_NOT_ENABLED", "Can not configure DeepCdr Remediation. Workflow technology DeepCdr is not enabled.")
				: IsValidDeepCdr(workflow.WorkflowSupportedTechnologies.DeepCdr, workflow),
			RemediationType.StoreAzureBlob or RemediationType.StoreS3 => CreateSuccessfulResponse(),
			RemediationType.StoreMetadefender => IsValidSanitizedRemediation(workflow),
			RemediationType.StoreLocal => IsValidSanitizedRemediation(workflow),
			RemediationType.CopyToMetadefenderKiosk => CreateSuccessfulResponse(),
			RemediationType.StoreMetaDefenderNetwork => CreateSuccessfulResponse(),
			RemediationType.DeleteEmptyFolders => CreateSuccessfulResponse(),
			_ => CreateSuccessfulResponse()
		};
	}

	/// <summary>
	/// The identity-scanning check runs first but only fires when DeepCdr is enabled. With DeepCdr
	/// disabled, the second check reports "not enabled" whether or not identity scanning is on.
	/// </summary>
	private static RemediationValidatorResponse IsValidDeepCdr(SupportedTechnologyDto technology, WorkflowCacheDto workflow)
	{
		if (workflow.IsIdentityScanningEnabled &&
			technology.Status is TechnologyStatusDto.Enabled or TechnologyStatusDto.EnabledWithOverrides)
		{
			return CreateErrorResponse("REST_API_MSG_SCAN_INTERVAL_DAYS_NOT_ALLOWED_WHEN_CDR_ENABLED", "Identity scanning does not currently support DeepCDR.");
		}

		if (technology.Status is not (TechnologyStatusDto.Enabled or TechnologyStatusDto.EnabledWithOverrides))
		{
			return CreateErrorResponse("REST_API_MSG_DEEP_CDR_NOT_ENABLED", "Can not configure DeepCdr Remediation. Workflow technology DeepCdr is not enabled.");
		}

		return CreateSuccessfulResponse();
	}
	private static RemediationValidatorResponse IsValidSanitizedRemediation(WorkflowCacheDto workflow)
	{
		// When WorkflowSupportedTechnologies is null, the status evaluates to null, which is not
		// Enabled, so the flag becomes true.
		var deepCdrNotEnabled = workflow.WorkflowSupportedTechnologies?.DeepCdr.Status is not (TechnologyStatusDto.Enabled or TechnologyStatusDto.EnabledWithOverrides);

		// Both conditions must hold: the DeepCdr technology is enabled and the workflow already
		// has an enabled DeepCdr remediation. A null Remediations list counts as none.
		if (!deepCdrNotEnabled && (workflow.Remediations?.Any(r => r.Type == RemediationType.DeepCdr && r.IsEnabled) ?? false))
		{
			return CreateSuccessfulResponse();
		}

		return CreateErrorResponse("REST_API_MSG_DEEP_CDR_NOT_ENABLED", "Can not configure DeepCdr Remediation. Workflow technology DeepCdr is not enabled.");
	}
	private static RemediationValidatorResponse CreateSuccessfulResponse()
	{
		return new RemediationValidatorResponse { Result = HandlerResponse.ResultType.Ok };
	}

	private static RemediationValidatorResponse CreateErrorResponse(string key, string message)
	{
		return new RemediationValidatorResponse
		{
			Result = HandlerResponse.ResultType.Error,
			ResponseKey = key,
			ResponseMessage = message
		};
	}
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class RemediationValidatorRequest : IRequest<RemediationValidatorResponse>
{
	/// <summary>
	/// Required and internal-init, so every request carries the workflow to look up.
	/// </summary>
	internal required string WorkflowId { get; init; }
	/// <summary>
	/// Nullable on purpose: null and false take the same early-Ok path in Handle.
	/// </summary>
	public bool? IsEnabled { get; init; }
	public RemediationType? Type { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RemediationValidatorResponse : HandlerResponse;
