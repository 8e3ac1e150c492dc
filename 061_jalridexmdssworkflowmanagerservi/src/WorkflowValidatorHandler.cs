/*
 * Validates a workflow configuration through MediatR. Workflows whose ScanProcessFlow is not
 * ScanEngine only have their size filters checked. ScanEngine workflows load the primary scan pool
 * from cache and pass through a fixed chain that stops at the first error: primary pool, filters,
 * failover pool, then scan interval. They then send a TestWorkflowCommandRequest through the
 * mediator to test the pools and rules, and map its outcome onto the response.
 */
using System.Linq;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class WorkflowValidatorHandler : IRequestHandler<WorkflowValidatorRequest, WorkflowValidatorResponse>
{
    private IMediator _mediator;
    private IReadCachedProvider<ScanPoolDto> _scanPoolCachedProvider;

    public WorkflowValidatorHandler(IMediator mediator, IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider)
    {
        _mediator = mediator;
        _scanPoolCachedProvider = scanPoolCachedProvider;
    }

    public async Task<WorkflowValidatorResponse> Handle(WorkflowValidatorRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Any flow other than ScanEngine skips the scan pool lookups and the mediator test
        // entirely.
        if (request.Workflow.ScanProcessFlow != ScanProcessFlow.ScanEngine)
        {
            var filterResponse = ValidateFilters(request.Workflow);
            if (filterResponse != null)
            {
                return filterResponse;
            }
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Success, ResponseMessage = "Successful request", ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }

        // A missing ScanPoolId is looked up as an empty string; a null result is reported by
        // ValidatePrimaryScanPool as an invalid scan pool id.
        var scanPoolResponse =  await _scanPoolCachedProvider.GetById(request.Workflow.ScanPoolId ?? string.Empty, cancellationToken);

        // The local checks run before the mediator call, so configuration errors are reported
        // without running the test.
        var (validationSuccess, validationError) = await ValidateWorkflowWithScanning(request.Workflow, scanPoolResponse, cancellationToken);
        if (!validationSuccess)
        {
            return validationError!;
        }

        // The failover pool id is passed on even when it is null.
        var scanPoolValidationResponse = await _mediator.Send(new TestWorkflowCommandRequest()
        {
            ScanPoolId = request.Workflow.ScanPoolId!,
            Rules = request.Workflow.Rules!,
            UserAgent = request.Workflow.UserAgent!,
            FailOverScanPoolId = request.Workflow.FailOverScanPoolId
        }, cancellationToken);

        if (scanPoolValidationResponse.Result != HandlerResponse.ResultType.Success)
        {
            // Too-many-requests keys from either the cloud or the core validation keep their own
            // key and message, so callers can tell throttling apart. Every other failure is
            // replaced by the generic invalid scan pool error.
            if (scanPoolValidationResponse.ResponseKey is "REST_API_MSG_MD_CLOUD_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS"
                or "REST_API_MSG_MD_CORE_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS")
            {
                return new WorkflowValidatorResponse
                {
                    Result = HandlerResponse.ResultType.Error, ResponseMessage = scanPoolValidationResponse.ResponseMessage, ResponseKey = scanPoolValidationResponse.ResponseKey
                };
            }
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error, ResponseMessage = "We were unable to validate the provided Workflow. Not all the Scan Instances in the initial or failover Scan Pool could be validated.", ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_SCAN_POOL"
            };
        }

        return new WorkflowValidatorResponse
        {
            Result = HandlerResponse.ResultType.Success, ResponseMessage = "Successful request", ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    /// <summary>
    /// The order matters. The primary pool is checked first, so the later failover comparison can
    /// dereference it, and the first non-null error is returned.
    /// </summary>
    private async Task<(bool isValid, WorkflowValidatorResponse? errorResponse)> ValidateWorkflowWithScanning(Workflow workflow, ScanPoolDto? scanPoolResponse,
        CancellationToken cancellationToken)
    {
        var primaryScanPoolValidationResponse = ValidatePrimaryScanPool(scanPoolResponse);
        if (primaryScanPoolValidationResponse != null)
        {
            return (false, primaryScanPoolValidationResponse);
        }

        var filterValidationResponse = ValidateFilters(workflow);
        if (filterValidationResponse != null)
        {
            return (false, filterValidationResponse);
        }

        var failOverValidationResponse = await ValidateFailOverScanPool(workflow, scanPoolResponse, cancellationToken);
        if (failOverValidationResponse != null)
        {
            return (false, failOverValidationResponse);
        }

        var scanIntervalValidationResponse = ValidateScanIntervalDays(workflow, workflow.ScanIntervalDays);
        if (scanIntervalValidationResponse != null)
        {
            return (false, scanIntervalValidationResponse);
        }

        return (true, null);
    }

    /// <summary>
    /// A missing pool and a pool with no scan instances get different error keys.
    /// </summary>
    private static WorkflowValidatorResponse? ValidatePrimaryScanPool(ScanPoolDto? scanPoolResponse)
    {
        if (scanPoolResponse == null)
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error, ResponseMessage = "The workflow cannot be saved because the scan pool is not valid.", ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_SCAN_POOL_ID"
            };
        }

        if (!scanPoolResponse.ScanInstances.Any())
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error, ResponseMessage = "The workflow cannot be saved because the selected scan pool does not have any scan instances.", ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_SCAN_POOL_NO_INSTANCES"
            };
        }

        return null;
    }

    /// <summary>
    /// Compares only MinimumSize with MaximumSize, and equal values pass. For example, 10 and 10 is
    /// accepted, while 20 and 10 is rejected.
    /// </summary>
    private static WorkflowValidatorResponse? ValidateFilters(Workflow workflow)
    {
        if (workflow.Filters.MinimumSize > workflow.Filters.MaximumSize)
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error, ResponseMessage = "Filters are misconfigured. Ensure that the minimum size is not greater than the maximum, and that the minimum date is not later than the maximum date.", ResponseKey = "REST_API_MSG_FILTERS_NOT_CORRECTLY_CONFIGURED"
            };
        }

        return null;
    }

    /// <summary>
    /// Without a failover id, no failover checks run at all.
    /// </summary>
    private async Task<WorkflowValidatorResponse?> ValidateFailOverScanPool(Workflow workflow, ScanPoolDto? primaryScanPool, CancellationToken cancellationToken)
    {
        if (workflow.FailOverScanPoolId == null)
        {
            return null;
        }

        var failOverScanPoolResponse = await _scanPoolCachedProvider.GetById(workflow.FailOverScanPoolId, cancellationToken);

        // primaryScanPool is not null here, because ValidatePrimaryScanPool has already returned
        // early for null.
        var responseValidation = GetFailOverScanPoolResponse(failOverScanPoolResponse, primaryScanPool!);

        // GetFailOverScanPoolResponse always returns a response, so a Success result is turned
        // back into null to let the chain continue.
        return responseValidation.Result != HandlerResponse.ResultType.Success ? responseValidation : null;
    }

    /// <summary>
    /// The failover pool must exist, have at least one scan instance and share the primary pool's
    /// ScanPoolType, checked in that order.
    /// </summary>
    private static WorkflowValidatorResponse GetFailOverScanPoolResponse(ScanPoolDto? failOverScanPoolResponse, ScanPoolDto scanPoolResponse)
    {
        if (failOverScanPoolResponse == null)
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "The workflow cannot be saved because the failover scan pool is not valid.",
                ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_FAILOVER_SCAN_POOL_ID"
            };
        }

        if (!failOverScanPoolResponse.ScanInstances.Any())
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "The workflow cannot be saved because the failover scan pool does not have any scan instances.",
                ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_FAILOVER_SCAN_POOL_NO_INSTANCES"
            };
        }

        // A pool type mismatch returns a generic message and key.
        if (failOverScanPoolResponse.ScanPoolType != scanPoolResponse.ScanPoolType)
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error, 
                ResponseMessage = "An error occurred", 
                ResponseKey = "An error occurred"
            };
        }

        return new WorkflowValidatorResponse
        {
            Result = HandlerResponse.ResultType.Success, 
            ResponseMessage = "Successful request", 
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    /// <summary>
    /// Rejects a positive scan interval when identity scanning is on and an enabled DeepCdr
    /// remediation exists. A null or zero interval, a missing remediation list or a disabled
    /// DeepCdr all pass. For example, an interval of 7 with identity scanning and enabled DeepCdr
    /// fails, while an interval of 0 passes.
    /// </summary>
    private static WorkflowValidatorResponse? ValidateScanIntervalDays(Workflow workflow, int? scanIntervalDays)
    {
        var isDeepCdrEnabled = workflow.Remediations?.Any(r => r.Type == RemediationType.DeepCdr && r.IsEnabled) ?? false;

        if (isDeepCdrEnabled && workflow.IsIdentityScanningEnabled && scanIntervalDays is > 0)
        {
            return new WorkflowValidatorResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_SCAN_INTERVAL_DAYS_NOT_ALLOWED_WHEN_CDR_ENABLED",
                ResponseMessage = "Identity scanning does not currently support DeepCDR."
            };
        }

        return null;
    }
}
