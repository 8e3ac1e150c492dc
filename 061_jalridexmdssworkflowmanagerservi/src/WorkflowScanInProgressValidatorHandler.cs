/*
 * Decides whether a workflow is still in use by checking, in order, file scans in progress, active
 * continuous-monitoring scans and scan schedules that reference its id. The workflow's scans are
 * loaded once and both scan filters run over that list. Schedules are queried only when neither
 * filter matches. The first non-empty group yields a Failure whose parameters list the matching
 * ids and storage ids; if all three are empty the result is Success.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Exception = System.Exception;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Both repositories are required; a null argument throws ArgumentNullException when the handler is
/// constructed, not when a request is handled.
/// </summary>
internal class WorkflowScanInProgressValidatorHandler(
    IScanRepository scanRepository,
    IScheduledScanRepository scheduledScanRepository)
    : IRequestHandler<WorkflowScanInProgressValidatorRequest, WorkflowScanInProgressValidatorResponse>
{
    private readonly IScanRepository _scanRepository =
        scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));

    private readonly IScheduledScanRepository _scheduledScanRepository = scheduledScanRepository ?? throw new ArgumentNullException(nameof(scheduledScanRepository));

    public async Task<WorkflowScanInProgressValidatorResponse> Handle(WorkflowScanInProgressValidatorRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scansBasedOnWorkflow = await _scanRepository.GetAllByWorkflowId(
            request.WorkflowId,
            cancellationToken);

        // The filter is deferred, so the Any check and each Select in the response re-run it over
        // the already loaded list, with no further repository call.
        var scansUsingWorkflow = GetScansUsingWorkflow(scansBasedOnWorkflow);

        if (scansUsingWorkflow.Any())
        {
            return CreateInUseScanResponse(scansUsingWorkflow);
        }

        var scansInRealTimeProcessing = GetScansInRealTimeProcessing(scansBasedOnWorkflow);

        if (scansInRealTimeProcessing.Any())
        {
            return CreateInUseRealTimeProcessingScanResponse(scansInRealTimeProcessing);
        }

        // Reached only when no scan blocks the workflow, so the schedule repository is not queried
        // whenever a scan-based failure is returned.
        var scanSchedules = await _scheduledScanRepository.GetByEventFilter(new GetScheduledScanEventFilter
        {
            WorkflowId = request.WorkflowId
        }, cancellationToken);

        if (scanSchedules.Any())
        {
            return CreateInUseScanScheduleResponse(scanSchedules);
        }

        return CreateSuccessfullResponse();
    }

    /// <summary>
    /// A file scan counts as in use when discovery is Discovered and scanning is New or
    /// FileScanned, or discovery is Discovering and scanning is FileScanned. For example,
    /// Discovering with New, or Discovered with Failed, does not count. Null entries and other scan
    /// types are ignored.
    /// </summary>
    private static IEnumerable<Scan> GetScansUsingWorkflow(IEnumerable<Scan> scans)
    {
        return scans.Where(o =>
        {
            if (o == null)
            {
                return false;
            }

            if (o.ScanType != ScanType.File)
            {
                return false;
            }

            return o.DiscoveryState switch
            {
                DiscoveryState.Discovered when
                    o.ScanningState == ScanningState.New ||
                    o.ScanningState == ScanningState.FileScanned => true,

                DiscoveryState.Discovering when
                    o.ScanningState == ScanningState.FileScanned => true,

                _ => false
            };
        });
    }

    /// <summary>
    /// A continuous-monitoring scan counts as active unless discovery failed, scanning failed, or
    /// both states are still New. For example, Discovering with New counts, while New with New does
    /// not. Null entries and other scan types are ignored.
    /// </summary>
    private static IEnumerable<Scan> GetScansInRealTimeProcessing(IEnumerable<Scan> scans)
    {
        return scans.Where(o =>
        {
            if (o == null)
            {
                return false;
            }

            if (o.ScanType != ScanType.ContinuousMonitoring)
            {
                return false;
            }

            return o.DiscoveryState switch
            {
                DiscoveryState.Failed => false,

                _ => o.ScanningState switch
                {
                    ScanningState.Failed => false,
                    ScanningState.New when o.DiscoveryState == DiscoveryState.New => false,

                    _ => true,
                }
            };
        });
    }

    /// <summary>
    /// Ids and storage ids are joined with commas from the same filtered sequence, so the nth entry
    /// of each list belongs to the same scan.
    /// </summary>
    private static WorkflowScanInProgressValidatorResponse CreateInUseScanResponse(IEnumerable<Scan> scansUsingWorkflow)
    {
        return new WorkflowScanInProgressValidatorResponse
        {
            Result = HandlerResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_WORKFLOW_WITH_SCANS_IN_PROGRESS",
            ResponseMessage = "Workflow is used by scans in progress.",
            ResponseMessageParams = new Dictionary<string, string>
            {
                { "scanIds", string.Join(",", scansUsingWorkflow.Select(s => s.Id)) },
                { "storageIds", string.Join(",", scansUsingWorkflow.Select(s => s.StorageId)) }
            }
        };
    }

    private static WorkflowScanInProgressValidatorResponse CreateInUseRealTimeProcessingScanResponse(IEnumerable<Scan> scansInRealTimeProcessing)
    {
        return new WorkflowScanInProgressValidatorResponse
        {
            Result = HandlerResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_WORKFLOW_WITH_RTPS_IN_PROGRESS",
            ResponseMessage = "Workflow is used by real time processing scans in progress.",
            ResponseMessageParams = new Dictionary<string, string>
            {
                { "scanIds", string.Join(",", scansInRealTimeProcessing.Select(s => s.Id)) },
                { "storageIds", string.Join(",", scansInRealTimeProcessing.Select(s => s.StorageId)) }
            }
        };
    }

    /// <summary>
    /// Here the scanIds parameter holds the schedules' own Id values, paired by position with their
    /// storage ids.
    /// </summary>
    private static WorkflowScanInProgressValidatorResponse CreateInUseScanScheduleResponse(
        IEnumerable<ScheduledScan> usedInScanSchedules)
    {
        return new WorkflowScanInProgressValidatorResponse
        {
            Result = HandlerResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_WORKFLOW_WITH_SCAN_SCHEDULES",
            ResponseMessage = "Workflow is used by schedule scans.",
            ResponseMessageParams = new Dictionary<string, string>
            {
                { "scanIds", string.Join(",", usedInScanSchedules.Select(s => s.Id)) },
                { "storageIds", string.Join(",", usedInScanSchedules.Select(s => s.StorageId)) }
            }
        };
    }

    private static WorkflowScanInProgressValidatorResponse CreateSuccessfullResponse()
    {
        return new WorkflowScanInProgressValidatorResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class WorkflowScanInProgressValidatorRequest : IRequest<WorkflowScanInProgressValidatorResponse>
{
    /// <summary>
    /// Passed unchanged to both the scan lookup and the schedule filter.
    /// </summary>
    internal required string WorkflowId { get; init; }
}

/// <summary>
/// Adds no members; the outcome travels entirely in the inherited HandlerResponse fields.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class WorkflowScanInProgressValidatorResponse : HandlerResponse;
