/*
 * Checks a scan instance against every workflow that uses its scan pool before the instance is
 * accepted. The handler loads those workflows, takes the first rule of each, and then runs two
 * checks in order. First the instance must expose all of those rules; then each workflow's
 * refreshed supported technologies must match what the instance reports for that rule. Public
 * cloud instances and instances without an API key skip both remote checks. Private steps pass
 * results through ValidationResult, and the first failure is returned as the response.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanInstanceValidatorHandler(IMediator mediator,
    IRefreshWorkflowSupportedTechnologiesPipeline refreshWorkflowSupportedTechnologiesPipeline,
    ITechnologiesStatusHelper technologiesStatusHelper) : IRequestHandler<ScanInstanceValidatorRequest, ScanInstanceValidatorResponse>
{
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    private readonly IRefreshWorkflowSupportedTechnologiesPipeline _refreshWorkflowSupportedTechnologiesPipeline = refreshWorkflowSupportedTechnologiesPipeline
                                                                       ?? throw new ArgumentNullException(nameof(refreshWorkflowSupportedTechnologiesPipeline));
    private readonly ITechnologiesStatusHelper _technologiesStatusHelper = technologiesStatusHelper ?? throw new ArgumentNullException(nameof(technologiesStatusHelper));

    public async Task<ScanInstanceValidatorResponse> Handle(ScanInstanceValidatorRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var workflowsResponse = await _mediator.Send(new GetMultipleWorkflowRequest
        {
            MultipleWorkflowsFilter = new MultipleWorkflowsFilter
            {
                ScanPoolId = request.ScanInstance.ScanPoolId
            }
        }, cancellationToken);

        // A failed workflow lookup stops validation; CreateErrorResponse keeps the lookup's
        // message, key and exception.
        if (workflowsResponse.Result != HandlerResponse.ResultType.Succeeded)
        {
            return CreateErrorResponse(workflowsResponse);
        }

        if (workflowsResponse.Workflows == null || !workflowsResponse.Workflows.Any())
        {
            // No workflows = no validation needed since nothing uses this ScanPool
            return new ScanInstanceValidatorResponse { Result = HandlerResponse.ResultType.Succeeded };
        }

        // Only each workflow's first rule counts; null or empty Rules give an empty string, which
        // is filtered out. Example: workflows with ["A"], ["A","B"] and null give "A","A","" →
        // Distinct "A","" → ["A"]. Distinct uses case-sensitive string equality.
        var workflowRules = workflowsResponse.Workflows
            .Select(workflow => workflow.Rules?.FirstOrDefault() ?? string.Empty)
            .Distinct()
            .Where(rule => !string.IsNullOrWhiteSpace(rule))
            .ToList();

        // Rules are checked before technologies, so technology requests are only sent when every
        // rule exists on the instance.
        var rulesValidationResult = await ValidateWithWorkflowRules(request.ScanInstance, workflowRules, cancellationToken);

        if (!rulesValidationResult.IsValid)
        {
            // On every invalid path Error is set, so the null-forgiving operator holds here.
            return rulesValidationResult.Error!;
        }

        var technologiesValidationResult = await ValidateMismatchedTechnologies(request.ScanInstance, workflowRules, workflowsResponse.Workflows, cancellationToken);

        return technologiesValidationResult.IsValid ? new ScanInstanceValidatorResponse { Result = HandlerResponse.ResultType.Succeeded } : technologiesValidationResult.Error!;
    }

    private async Task<ValidationResult> ValidateWithWorkflowRules(AddScanInstanceDto scanInstance,
        IEnumerable<string> workflowRules,
        CancellationToken cancellationToken)
    {
        if (ShouldSkipValidation(scanInstance))
        {
            return new ValidationResult(true, null);
        }

        // Asks the instance itself for its rule names, using its URL and API key.
        var response = await _mediator.Send(new GetMdCoreInstanceRulesQueryRequest
        {
            ScanInstanceUrl = scanInstance.Url,
            ScanInstanceApiKey = scanInstance.ApiKey
        }, cancellationToken);

        // A Succeeded reply with a null rule list still becomes Failed, because
        // CreateErrorResponse turns Succeeded into Failed.
        if (response.Result != HandlerResponse.ResultType.Succeeded || response.Rules == null)
        {
            return new ValidationResult(false, CreateErrorResponse(response));
        }

        // The set makes each lookup constant time, and the comparison is case-sensitive. Example:
        // workflow rules ["A","B"] against instance rules ["A"] gives missingRules "B".
        var availableRulesSet = new HashSet<string>(response.Rules);
        var missingRules = workflowRules.Where(rule => !availableRulesSet.Contains(rule)).ToList();

        if (missingRules.Count > 0)
        {
            return new ValidationResult(false, CreateError("REST_API_MSG_SCAN_INSTANCE_MISSING_RULES",
                "Scan Instance is missing Rules that are used in Scan Pool's Workflows",
                new Dictionary<string, string> { { "missingRules", string.Join(", ", missingRules) } }));
        }

        return new ValidationResult(true, null);
    }

    /// <summary>
    /// A null or empty API key means the instance cannot be queried, so validation is skipped
    /// instead of failing.
    /// </summary>
    private static bool ShouldSkipValidation(AddScanInstanceDto scanInstance)
    {
        return scanInstance.ScanInstanceType == ScanInstanceTypeDto.PublicCloud || string.IsNullOrEmpty(scanInstance.ApiKey);
    }

    private async Task<ValidationResult> ValidateMismatchedTechnologies(AddScanInstanceDto scanInstance,
        IEnumerable<string> workflowRules,
        IEnumerable<WorkflowDto> workflows,
        CancellationToken cancellationToken)
    {
        if (ShouldSkipValidation(scanInstance))
        {
            return new ValidationResult(true, null);
        }

        var scanInstanceValidationResult = await GetScanInstanceTechnologies(workflowRules, scanInstance, cancellationToken);
        if (!scanInstanceValidationResult.IsValid)
        {
            return scanInstanceValidationResult;
        }

        // Each workflow is refreshed here, so its supported technologies are compared as they are
        // after the refresh, not as the lookup returned them.
        var workflowsValidationResult = await GetWorkflowsWithTechnologies(workflows.Select(w => w.Id).ToList(), cancellationToken);
        if (!workflowsValidationResult.IsValid)
        {
            return workflowsValidationResult;
        }

        // Returns at the first workflow with any mismatch, so later workflows are not reported.
        foreach (var workflow in workflowsValidationResult.Value)
        {
            // Matches the workflow's first rule to the instance's technologies ignoring case,
            // unlike the case-sensitive rule check above.
            var matchingTech = scanInstanceValidationResult.Value.FirstOrDefault(x => x.Rule.Equals(workflow.Rules?.FirstOrDefault(), StringComparison.OrdinalIgnoreCase));
            var rule = matchingTech.Rule;
            var scanInstanceTechnologies = matchingTech.Technologies;
            var technologyMismatches = _technologiesStatusHelper.GetMismatchedTechnologies(workflow.WorkflowSupportedTechnologies, scanInstanceTechnologies);
            if (technologyMismatches.Any())
            {
                return new ValidationResult(false, CreateError("REST_API_MSG_TECHNOLOGIES_MISMATCHED",
                    "Scan Instance has mismatched supported technologies",
                    new Dictionary<string, string>
                    {
                        { "workflowId", workflow.Id },
                        { "rule", rule },
                        { "technologies", string.Join(", ", technologyMismatches) },
                    }));
            }
        }

        return new ValidationResult(true, null);
    }

    private async Task<ValidationResult<List<(string Rule, WorkflowSupportedTechnologiesDto? Technologies)>>> GetScanInstanceTechnologies(
        IEnumerable<string> rules,
        AddScanInstanceDto scanInstance,
        CancellationToken cancellationToken)
    {
        // Builds one request per rule; the tasks start as Select is enumerated by Task.WhenAll, so
        // they run concurrently.
        var rulesTasks = rules.Select(async rule =>
        {
            var response = await _mediator.Send(new GetMdCoreInstanceTechnologiesCommandRequest
            {
                ScanInstanceUrl = scanInstance.Url,
                ScanInstanceApiKey = scanInstance.ApiKey,
                WorkflowRule = rule
            }, cancellationToken);

            return (Rule: rule, Response: response);
        });

        // WhenAll returns results in input order, which keeps each rule paired with its own reply.
        var scanInstanceTechnologiesResult = await Task.WhenAll(rulesTasks);

        // The first reply, in rule order, that failed or has no technologies becomes the error for
        // the whole step.
        var errorResponse = scanInstanceTechnologiesResult.Select(x => x.Response)
            .FirstOrDefault(x => x.Result != HandlerResponse.ResultType.Succeeded || x.Technologies == null);

        if (errorResponse is not null)
        {
            return new ValidationResult<List<(string Rule, WorkflowSupportedTechnologiesDto? Technologies)>>(false, CreateErrorResponse(errorResponse), null);
        }

        var result = scanInstanceTechnologiesResult.Select(x => (x.Rule, x.Response.Technologies)).ToList();

        return new ValidationResult<List<(string Rule, WorkflowSupportedTechnologiesDto? Technologies)>>(true, null, result);
    }

    /// <summary>
    /// Workflows are refreshed one at a time, and the loop stops at the first failure or missing
    /// workflow. On success the list holds the refreshed DTOs in id order.
    /// </summary>
    private async Task<ValidationResult<List<WorkflowDto>>> GetWorkflowsWithTechnologies(List<string> workflowsIds, CancellationToken cancellationToken)
    {
        var workflowsDto = new List<WorkflowDto>();
        foreach (var workflowsId in workflowsIds)
        {
            var refreshedWorkflowResponse = await _refreshWorkflowSupportedTechnologiesPipeline.Handle(
                new RefreshWorkflowSupportedTechnologiesPipelineRequest
                {
                    WorkflowId = workflowsId,
                }, cancellationToken);

            if (refreshedWorkflowResponse.Result != HandlerResponse.ResultType.Succeeded || refreshedWorkflowResponse.Workflow == null)
            {
                return new ValidationResult<List<WorkflowDto>>(false, CreateErrorResponse(refreshedWorkflowResponse), null);
            }

            workflowsDto.Add(refreshedWorkflowResponse.Workflow);
        }

        return new ValidationResult<List<WorkflowDto>>(true, null, workflowsDto);
    }

    /// <summary>
    /// Copies message, key, exception and parameters from any handler response. A Succeeded status
    /// becomes Failed so that a success with missing data still reads as a failure; other statuses
    /// are kept.
    /// </summary>
    private static ScanInstanceValidatorResponse CreateErrorResponse(HandlerResponse response) => new()
    {
        Result = response.Result == HandlerResponse.ResultType.Succeeded ? HandlerResponse.ResultType.Failed : response.Result,
        ResponseMessage = response.ResponseMessage,
        ResponseKey = response.ResponseKey,
        Exception = response.Exception,
        ResponseMessageParams = response.ResponseMessageParams,
    };

    /// <summary>
    /// Builds a Failed response with a given key and message; missing parameters become an empty
    /// dictionary rather than null.
    /// </summary>
    private static ScanInstanceValidatorResponse CreateError(string key, string message, Dictionary<string, string>? parameters = null) => new()
    {
        Result = HandlerResponse.ResultType.Failed,
        ResponseKey = key,
        ResponseMessage = message,
        ResponseMessageParams = parameters ?? new Dictionary<string, string>()
    };

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for internal helper classes")]
    private class ValidationResult(bool isValid, ScanInstanceValidatorResponse? error)
    {
        public bool IsValid { get; } = isValid;
        public ScanInstanceValidatorResponse? Error { get; } = error;
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for internal helper classes")]
    private sealed class ValidationResult<T>(bool isValid, ScanInstanceValidatorResponse? error, T value)
        : ValidationResult(isValid, error)
    {
        public T Value { get; } = value;
    }
}
