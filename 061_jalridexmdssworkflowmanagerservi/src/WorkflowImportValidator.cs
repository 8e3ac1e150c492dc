/*
 * Validates a workflow being imported and, on success, builds the service's Workflow model from
 * the import DTO, choosing the scan pool it will use. Move or copy remediations whose storage
 * protocol is not among the enabled modules are rejected first. Workflows with a non-default scan
 * process flow skip pool checks. Otherwise the tenant's scan pools are fetched over the event bus.
 * The requested pool is kept if it exists, else the default pool of the matching type is used if
 * it has scan instances.
 */
#nullable enable
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal class WorkflowImportValidator : IRequestHandler<WorkflowImportValidatorRequest, WorkflowImportValidatorResponse>
{
    private IEventBusService _eventBusService;

    private IEventBusTenantProvider _eventBusTenantProvider;

    public WorkflowImportValidator(IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failing one ends the call: remediations, then the
    /// skip test, then the pool lookup, so the event bus is called only when both earlier checks
    /// pass.
    /// </summary>
    public async Task<WorkflowImportValidatorResponse> Handle(WorkflowImportValidatorRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var remediationsErrorResponse = ValidateRemediations(request.Workflow.Remediations);

        if (remediationsErrorResponse is not null)
        {
            return remediationsErrorResponse;
        }

        // Skipped workflows get a null ScanPoolId and no fail-over pool, since no pool list is
        // fetched to check either id against.
        if (ShouldSkipScanPoolValidation(request.Workflow))
        {
            return new WorkflowImportValidatorResponse
            {
                Result = HandlerResponse.ResultType.Success,
                Workflow = GetNewWorkflow(request.Workflow, null, false)
            };
        }

        // The event carries only the tenant id from the tenant provider; the ids the workflow
        // names are matched locally below.
        var response = await _eventBusService
            .PublishGetMultipleScanPoolsEvent(new GetMultipleScanPoolsEvent { TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);

        // A null pool list is treated like a failed call, which also lets the lookups below use
        // ScanPools without further null checks.
        if (response.Result != RpcResponse.ResultType.Success || response.ScanPools == null)
        {
            return new WorkflowImportValidatorResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_IMPORT_SCAN_CONFIGURATION_FAILED",
                ResponseMessage = "We were unable to import the requested Workflow."
            };
        }

        // The requested pool is kept only when its Id equals the workflow's ScanPoolId exactly,
        // case included.
        var scanPool = response.ScanPools.FirstOrDefault(e =>
            string.Equals(e.Id, request.Workflow.ScanPoolId, StringComparison.Ordinal));

        // Computed before the branch but used only when the requested pool is found; the
        // default-pool fallback always drops the fail-over id.
        var hasFailOverScanPool = CheckIfHasFailOverScanPool(response, request.Workflow);

        if (scanPool != null)
        {
            return new WorkflowImportValidatorResponse
            {
                Result = HandlerResponse.ResultType.Success,
                Workflow = GetNewWorkflow(request.Workflow, scanPool.Id, hasFailOverScanPool)
            };
        }

        // Fallback pool type follows the user agent: a null, empty or whitespace UserAgent means
        // OnPremise, any other value means MftAgent.
        var scanPoolType = string.IsNullOrWhiteSpace(request.Workflow.UserAgent)
            ? ScanInstanceTypeDto.OnPremise
            : ScanInstanceTypeDto.MftAgent;

        if (response.ScanPools.FirstOrDefault(e => e.IsDefault && e.ScanPoolType == scanPoolType) is { } defaultScanPool)
        {
            if (defaultScanPool.ScanInstances.Any())
            {
                return new WorkflowImportValidatorResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    Workflow = GetNewWorkflow(request.Workflow, defaultScanPool.Id, false)
                };
            }

            // A default pool without scan instances fails with its own key, unlike the generic
            // failure when no default pool of that type exists.
            return new WorkflowImportValidatorResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "The workflow cannot be saved because the selected scan pool does not have any scan instances.",
                ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_SCAN_POOL_NO_INSTANCES",
            };
        }

        return new WorkflowImportValidatorResponse
        {
            Result = HandlerResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_IMPORT_SCAN_CONFIGURATION_FAILED",
            ResponseMessage = "We were unable to import the requested Workflow."
        };
    }

    /// <summary>
    /// True only when a fail-over id is set and some returned pool has exactly that id; ScanPools
    /// is expected non-null, which Handle has already checked.
    /// </summary>
    private static bool CheckIfHasFailOverScanPool(GetMultipleScanPoolsRpcResponse scanPoolResponse, ImportWorkflowDto workflow)
    {
        return workflow.FailOverScanPoolId != null && scanPoolResponse.ScanPools.Any(e => string.Equals(e.Id, workflow.FailOverScanPoolId, StringComparison.Ordinal));
    }

    /// <summary>
    /// A null ScanProcessFlow counts as the enum's default, so validation is skipped only when the
    /// flow is set to a non-default value.
    /// </summary>
    private static bool ShouldSkipScanPoolValidation(ImportWorkflowDto workflow)
    {
        var shouldSkip = (workflow.ScanProcessFlow ?? default(ScanProcessFlowDto)) != default(ScanProcessFlowDto);

        return shouldSkip;
    }

    /// <summary>
    /// Returns null when every move or copy remediation passes, including when there are none;
    /// otherwise returns a failure for the first one whose protocol is not enabled, without
    /// checking the rest.
    /// </summary>
    private static WorkflowImportValidatorResponse? ValidateRemediations(ICollection<RemediationDto> remediations)
    {
        var moveCopyRemediations = remediations.Where(r =>
            r.HandlingType is RemediationHandlingType.RelocateToSpecificLocation or RemediationHandlingType.CreateCopyToSpecificLocation);

        foreach (var moveCopyRemediation in moveCopyRemediations)
        {
            // A configuration that parses to null, or yields a null protocol, is let through
            // rather than rejected; a protocol passes when its integer value is in EnabledModules.
            var typedRemediationConfig = JsonParser<MoveCopyRemediationConfigDto>
                .Deserialize(moveCopyRemediation.Configuration, null);

            var protocol = typedRemediationConfig?.DestinationStorageInformation.StorageType.ProtocolType;

            if (protocol is null || CommonEnvironmentVariable.EnabledModules.Contains((int)protocol.Value))
            {
                continue;
            }

            return new WorkflowImportValidatorResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_DESTINATION_PROTOCOL_TYPE_NOT_ENABLED",
                ResponseMessage = "At least one of this workflow's destination storage modules is not enabled"
            };
        }

        return null;
    }

    /// <summary>
    /// The scan pool id comes from the caller, not the DTO, and the fail-over id is copied only
    /// when hasFailOverScanPool is true. Null flags become false or the enum default, enums are
    /// cast by underlying value, and filters are converted with a fresh version 7 GUID string on
    /// every call.
    /// </summary>
    private static Workflow GetNewWorkflow(ImportWorkflowDto oldWorkflow, string? scanPoolId, bool hasFailOverScanPool)
    {
        return new Workflow
        {
            Id = oldWorkflow.Id,
            ScanPoolId = scanPoolId,
            Name = oldWorkflow.Name,
            ScanProcessFlow = (jalridex.mdss.workflowmanager.service.ScanProcessFlow)(oldWorkflow.ScanProcessFlow ?? default(ScanProcessFlowDto)),
            IsIdentityScanningEnabled = oldWorkflow.IsIdentityScanningEnabled ?? false,
            ScanIntervalDays = (short?)oldWorkflow.ScanIntervalDays,
            Rules = oldWorkflow.Rules?.ToList(),
            Type = (jalridex.mdss.workflowmanager.service.WorkflowType)oldWorkflow.Type,
            UserAgent = oldWorkflow.UserAgent,
            FailOverScanPoolId = hasFailOverScanPool ? oldWorkflow.FailOverScanPoolId : null,
            Filters = FiltersConverter.Convert(oldWorkflow.Filters, Guid.CreateVersion7().ToString(), oldWorkflow.Id),
            FileDefinition = oldWorkflow.FileDefinition == null
                ? null
                : new FileDefinition
                {
                    BlockingStrategy = oldWorkflow.FileDefinition.BlockingStrategy,
                    ConfigurableBlockingStrategy =
                        ConfigurableBlockingStrategyConverter.Convert(oldWorkflow.FileDefinition
                            .ConfigurableBlockingStrategy),
                },
            WorkflowSupportedTechnologies = GetWorkflowSupportedTechnologies(oldWorkflow)
        };
    }

    /// <summary>
    /// Each of the four statuses is copied by value; when the DTO has no
    /// WorkflowSupportedTechnologies the cast yields null and the status falls back to the enum
    /// default.
    /// </summary>
    private static WorkflowSupportedTechnologies GetWorkflowSupportedTechnologies(ImportWorkflowDto oldWorkflow)
    {
        return new WorkflowSupportedTechnologies
        {
            DeepCdr = new SupportedTechnology
            {
                Status = (TechnologyStatus?)oldWorkflow.WorkflowSupportedTechnologies?.DeepCdr.Status ?? default
            },
            Dlp = new SupportedTechnology
            {
                Status = (TechnologyStatus?)oldWorkflow.WorkflowSupportedTechnologies?.Dlp.Status ?? default
            },
            Metascan = new SupportedTechnology
            {
                Status = (TechnologyStatus?)oldWorkflow.WorkflowSupportedTechnologies?.Metascan.Status ?? default
            },
            SandBox = new SupportedTechnology
            {
                Status = (TechnologyStatus?)oldWorkflow.WorkflowSupportedTechnologies?.SandBox.Status ?? default
            }
        };
    }
}

internal sealed class WorkflowImportValidatorRequest : IRequest<WorkflowImportValidatorResponse>
{
    public required ImportWorkflowDto Workflow { get; init; }
}

/// <summary>
/// Workflow is set only on Success responses; every Failure path leaves it null and fills
/// ResponseKey and ResponseMessage instead.
/// </summary>
internal sealed class WorkflowImportValidatorResponse : HandlerResponse
{
    public Workflow? Workflow { get; init; }
}
