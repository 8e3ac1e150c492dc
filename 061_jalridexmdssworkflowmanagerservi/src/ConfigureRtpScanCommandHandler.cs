/*
 * Configures real-time protection on an existing real-time scan of a storage. Handle finds the
 * scan and rejects the request, in order, for a missing scan, RTP not enabled, an invalid start
 * date, a change to a running scan that needs a new snapshot, a failed workflow check, or a
 * reached polling limit. Execute audits the change and, when settings differ, stops the scan and
 * takes a new workflow snapshot. It then saves the settings through the repository. For
 * event-based handling on SharePoint Online storage, it also publishes a Graph subscription event.
 * Failures come back as responses with message keys rather than exceptions.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using RtpScanLog = jalridex.mdss.workflowmanager.service.RtpScanLog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
///     Handles the configuration of a Real-Time Protection (RTP) scan.
///     This includes enabling/disabling RTP, setting scan priority, and managing RTP-specific
///     configurations.
/// </summary>
internal class ConfigureRtpScanCommandHandler : IRequestHandler<ConfigureRtpScanCommandRequest,
    ConfigureRtpScanCommandResponse>
{
    private IScanLogService _scanLogService;
    private IEventBusService _eventBusService;
    private IManagedAesFactory _managedAesFactory;
    private IMediator _mediator;
    private readonly IScanRepository _scanRepository;
    /// <summary>
    /// Supplies the TenantId that is put on the Graph subscription event.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// Asked with the requested handling type; a true answer rejects the request with the
    /// maximum-polling-scans message.
    /// </summary>
    private readonly ICloudRtpPollingLimitValidator _cloudRtpPollingLimitValidator;
    public ConfigureRtpScanCommandHandler(IScanRepository scanRepository, IScanLogService scanLogService,
        IEventBusService eventBusService, IManagedAesFactory managedAesFactory, IMediator mediator,
        IEventBusTenantProvider eventBusTenantProvider, ICloudRtpPollingLimitValidator cloudRtpPollingLimitValidator)
    {
        _scanLogService = scanLogService;
        _eventBusService = eventBusService;
        _managedAesFactory = managedAesFactory;
        _mediator = mediator;
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
        _cloudRtpPollingLimitValidator = cloudRtpPollingLimitValidator ?? throw new ArgumentNullException(nameof(cloudRtpPollingLimitValidator));
    }

    /// <summary>
    ///     Handles the configuration of RTP (Real-Time Protection) for a scan.
    ///     This method configures the RTP settings for a given scan, including enabling/disabling RTP,
    ///     setting scan priority.
    /// </summary>
    /// <param name="request">The request containing RTP configuration details</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    /// <returns>A response indicating success or failure of the RTP configuration</returns>
    public async Task<ConfigureRtpScanCommandResponse> Handle(ConfigureRtpScanCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Without a ScanId, the storage's first real-time scan is taken. With one, the scan must
        // also be real-time and on the same storage, or the not-found answer follows.
        var rtpScan = request.ScanId == null
            ? (await _scanRepository.GetByEventFilter(new GetScanEventFilter
            {
                ScanPartition = null, StorageId = request.Storage.Id, ScanType = [ScanType.RealTime]
            }, cancellationToken)).Scans.FirstOrDefault()
            : (await _scanRepository.GetByEventFilter(new GetScanEventFilter
            {
                ScanId = [request.ScanId], StorageId = request.Storage.Id, ScanType = [ScanType.RealTime]
            }, cancellationToken)).Scans.FirstOrDefault();
        if (rtpScan is null)
        {
            // An audit entry is written even though nothing gets configured; HandleAudit logs it
            // at Important level with no scan.
            await HandleAudit(request, null, cancellationToken);
            return new ConfigureRtpScanCommandResponse
            {
                Result = HandlerResponse.ResultType.ValidationError,
                ResponseMessage = "We were unable to retrieve the Scan. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND"
            };
        }

        // A request whose IsEnabled is false is audited and answered with the generic error, and
        // the scan is left unchanged.
        if (!request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled)
        {
            await HandleAudit(request, rtpScan, cancellationToken);
            return new ConfigureRtpScanCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        // This check runs before the running-scan test, which compares the request's StartDate.
        // This and every later rejection in Handle returns without writing an audit entry.
        var startDateValidationError = RtpStartDateValidator.ValidateAndNormalizeStartDate(request.ConfigureRtpScanDto.ScanConfigDto);
        if (startDateValidationError.HasValue)
        {
            return new ConfigureRtpScanCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = startDateValidationError.Value.ResponseMessage,
                ResponseKey = startDateValidationError.Value.ResponseKey
            };
        }

        // Since the request enables RTP, an already enabled scan passes only if workflow, priority
        // and start date are all unchanged. For example, a request with priority 5 on a running
        // scan with priority 3 is refused. A disabled scan always differs on IsEnabled, so it goes
        // on to Execute's snapshot path.
        if (rtpScan.RealTimeIsEnabled && UpdateRequiresNewSnapshot(request, rtpScan))
        {
            return new ConfigureRtpScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Cannot reconfigure a running RTP scan. The scan must be stopped before reconfiguring.",
                ResponseKey = "REST_API_MSG_CANNOT_RECONFIGURE_RUNNING_RTP_SCAN"
            };
        }

        var validationError = await ValidateWorkflow(request, cancellationToken);
        if (validationError is not null)
        {
            return validationError;
        }

        var limitRejection = await ValidateCloudPollingLimit(request, cancellationToken);
        if (limitRejection is not null)
        {
            return limitRejection;
        }

        return await Execute(request, rtpScan, cancellationToken);
    }

    /// <summary>
    /// Delegates to WorkflowScanStartValidatorRequest for this storage and workflow, and passes its
    /// result, key, message and message parameters through unchanged.
    /// </summary>
    private async Task<ConfigureRtpScanCommandResponse?> ValidateWorkflow(ConfigureRtpScanCommandRequest request, CancellationToken cancellationToken)
    {
        var validateWorkflowResponse = await _mediator.Send(new WorkflowScanStartValidatorRequest()
        {
            StorageId = request.Storage.Id,
            WorkflowId = request.ConfigureRtpScanDto.WorkflowId
        }, cancellationToken);
        if (validateWorkflowResponse.Result != HandlerResponse.ResultType.Success)
        {
            return new ConfigureRtpScanCommandResponse
            {
                Result = validateWorkflowResponse.Result,
                ResponseKey = validateWorkflowResponse.ResponseKey,
                ResponseMessage = validateWorkflowResponse.ResponseMessage,
                ResponseMessageParams = validateWorkflowResponse.ResponseMessageParams,
            };
        }
        return null;
    }

    private async Task<ConfigureRtpScanCommandResponse?> ValidateCloudPollingLimit(ConfigureRtpScanCommandRequest request, CancellationToken cancellationToken)
    {
        var rtpConfig = request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig;
        // With RTP not enabled there is nothing to limit. Otherwise a reached limit for the
        // requested handling type gives the fixed error below.
        if (rtpConfig?.IsEnabled != true)
        {
            return null;
        }

        if (!await _cloudRtpPollingLimitValidator.IsLimitReached(rtpConfig.HandlingType, cancellationToken))
        {
            return null;
        }

        return new ConfigureRtpScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = "Failed to start RTP scan. The maximum number of running polling RTP scans has been reached.",
            ResponseKey = "REST_API_MSG_START_RTP_SCAN_FAILED_MAX_RUNNING_POLLING_RTP_SCANS_REACHED"
        };
    }

    /// <summary>
    /// Returns true when any requested value differs from the stored scan: a given WorkflowId
    /// (compared ordinally, so case matters), a given Priority, IsEnabled, or StartDate. A null
    /// WorkflowId or Priority means no change. StartDate is compared even when null, so a null
    /// request date against a stored date counts as a change.
    /// </summary>
    private static bool UpdateRequiresNewSnapshot(ConfigureRtpScanCommandRequest request, Scan rtpScan)
    {
        if (request.ConfigureRtpScanDto.WorkflowId != null &&
            !string.Equals(request.ConfigureRtpScanDto.WorkflowId, rtpScan.WorkflowId, StringComparison.Ordinal))
        {
            return true;
        }

        if (request.ConfigureRtpScanDto.Priority.HasValue && request.ConfigureRtpScanDto.Priority != rtpScan.Priority)
        {
            return true;
        }

        if (request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig?.IsEnabled != null &&
            request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled != rtpScan.RealTimeIsEnabled)
        {
            return true;
        }

        if (request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig?.StartDate != rtpScan.RealTimeStartDate)
        {
            return true;
        }

        return false;
    }

    private async Task<ConfigureRtpScanCommandResponse> Execute(ConfigureRtpScanCommandRequest request, Scan rtpScan, CancellationToken cancellationToken)
    {
        // log RTP scan status change or handling type change
        await HandleAudit(request, rtpScan, cancellationToken);
        // Recomputed here from the scan before it is updated further down, so it gives the same
        // answer Handle saw.
        var updateRequiresNewSnapshot = UpdateRequiresNewSnapshot(request, rtpScan);

        if (updateRequiresNewSnapshot)
        {
            // This must run before the snapshot request. On a disabled-to-enabled switch it fills
            // a missing StartDate with the current UTC time and sets StartTime to now. The
            // snapshot command and ConfigureRtp then read these values from the same DTO, so a
            // null StartDate becomes "now" in both.
            UpdateRtpStartTimeOnEnableAndConfigure(request.ConfigureRtpScanDto, rtpScan);

            // The scan is stopped before the snapshot is requested. If the snapshot fails, the
            // handler returns at once, leaving the scan stopped and ConfigureRtp not called.
            await _scanRepository.StopRtpScan(rtpScan.Id, cancellationToken);
            var snapshotResult = await _mediator.Send(new AddScanWorkflowSnapshotCommandRequest()
            {
                ScanId = rtpScan.Id,
                WorkflowId = request.ConfigureRtpScanDto.WorkflowId,
                ScanStartTime = request.ConfigureRtpScanDto.StartTime.GetValueOrDefault(),
                Storage = request.Storage,
                Account = request.Account,
                RealTimeStartDate = request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.StartDate
            }, cancellationToken);

            if (snapshotResult.Result != HandlerResponse.ResultType.Success)
            {
                return new ConfigureRtpScanCommandResponse()
                {
                    Result = snapshotResult.Result,
                    ResponseKey = snapshotResult.ResponseKey,
                    ResponseMessage = snapshotResult.ResponseMessage
                };
            }
        }

        // The settings are saved on both paths, after the new snapshot when one is taken.
        var success = await _scanRepository.ConfigureRtp(request, cancellationToken);
        if (!success)
        {
            Log.Error("Failed to configure RTP scan status");
            // On a failed save, the audit is written a second time, after the one at the start of
            // Execute.
            await HandleAudit(request, rtpScan, cancellationToken);
            return new ConfigureRtpScanCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        // The in-memory scan is brought in line with what was saved. A null Priority or StartDate
        // keeps the stored value, so a scan with priority 3 and no requested priority stays at 3.
        rtpScan.Priority = request.ConfigureRtpScanDto.Priority ?? rtpScan.Priority;
        rtpScan.RealTimeIsEnabled = request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled;
        rtpScan.RealTimeStartDate = request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.StartDate ?? rtpScan.RealTimeStartDate;

        // rtpScan now holds the request's IsEnabled, so this branch follows the value that was
        // just saved.
        if (rtpScan.RealTimeIsEnabled)
        {
            var graphSubscriptionResponse = await HandleGraphSubscription(
                request,
                rtpScan,
                cancellationToken
            );

            if (graphSubscriptionResponse.Result != HandlerResponse.ResultType.Success)
            {
                // The settings are already saved at this point; the subscription error is returned
                // as is.
                return graphSubscriptionResponse;
            }
        }
        return new ConfigureRtpScanCommandResponse()
        {
            ScanId = rtpScan.Id,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    private async Task<ConfigureRtpScanCommandResponse> HandleGraphSubscription(
        ConfigureRtpScanCommandRequest request,
        Scan rtpScan,
        CancellationToken cancellationToken
    )
    {
        // Only push handling on a Graph (SharePoint) storage gets a subscription; everything else
        // succeeds without one.
        if (IsEligibleForGraphSubscription(request))
        {
            // The event is published with the Create action and the provider's tenant id. Success
            // or failure comes back in the RPC result, not as an exception.
            var graphSubscriptionResponse = await _eventBusService.PublishGraphSubscriptionEvent(
                    new GraphSubscriptionEvent
                    {
                        ClientId = request.Storage.ClientId,
                        MdssBaseUrl = request.MdssBaseUrl,
                        ScanId = rtpScan.Id,
                        StorageSource = request.Storage.Source,
                        AccountId = request.Account.Id,
                        ActionType = GraphSubscriptionActionType.Create,
                        TenantId = _eventBusTenantProvider.TenantId
                    },
                    cancellationToken
                );

            // An RPC failure keeps its message and key but is reported with the Error result type.
            if (graphSubscriptionResponse.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("Failed to create graph subscription for scan {ScanId}", rtpScan.Id);
                return new ConfigureRtpScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = graphSubscriptionResponse.ResponseMessage,
                    ResponseKey = graphSubscriptionResponse.ResponseKey
                };
            }

            Log.Information("All graph subscriptions created for scan {ScanId}", rtpScan.Id);
        }

        return new ConfigureRtpScanCommandResponse()
        {
            ScanId = rtpScan.Id,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    /// <summary>
    /// Writes up to two audit entries. The first is an Enabled action, either when no scan was
    /// found (Important level) or when the requested IsEnabled differs from the scan's. The second
    /// is a Changed action when the requested handling type differs from the scan's.
    /// </summary>
    private async Task HandleAudit(ConfigureRtpScanCommandRequest request, Scan? rtpScan, CancellationToken cancellationToken)
    {
        if (rtpScan is null) // scan is not found, but requested to configure RTP
        {
            await _scanLogService.LogRtpAction(null, request, RtpScanLog.RtpScanAction.Enabled, request.UserInfo, new StorageDto(request.Storage), AuditLogLevel.Important, cancellationToken);
        }
        else if (WasRtpStatusChanged(request, rtpScan))
        {
            await _scanLogService.LogRtpAction(rtpScan, request, RtpScanLog.RtpScanAction.Enabled, request.UserInfo, new StorageDto(request.Storage), AuditLogLevel.Default, cancellationToken);
        }

        if (rtpScan != null && request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.HandlingType != rtpScan.RealTimeHandlingType)
        {
            await _scanLogService.LogRtpAction(rtpScan, request, RtpScanLog.RtpScanAction.Changed, request.UserInfo, new StorageDto(request.Storage), AuditLogLevel.Default, cancellationToken);
        }
    }

    private static bool WasRtpStatusChanged(ConfigureRtpScanCommandRequest request, Scan rtpScan)
    {
        return request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled !=
               rtpScan.RealTimeIsEnabled;
    }

    private static void UpdateRtpStartTimeOnEnableAndConfigure(ConfigureRtpScanDto configureRtpScanDto, Scan rtpScan)
    {
        if (!rtpScan.RealTimeIsEnabled && configureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled)
        {
            var realTimeScanConfig = configureRtpScanDto.ScanConfigDto.RealTimeScanConfig;
            var startDate = realTimeScanConfig.StartDate ?? DateTime.UtcNow;
            if (realTimeScanConfig.StartDate == null)
            {
                // The filled StartDate is written back onto the request DTO, so later readers see
                // the same value.
                realTimeScanConfig.StartDate = startDate;
            }
            configureRtpScanDto.StartTime = DateTime.UtcNow;
        }

        // When the scan is already enabled and stays enabled, StartTime is cleared to null.
        if (rtpScan.RealTimeIsEnabled && configureRtpScanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled)
        {
            configureRtpScanDto.StartTime = null;
        }
    }

    private static bool IsEligibleForGraphSubscription(ConfigureRtpScanCommandRequest request)
    {
        var isPushHandling =
            request.ConfigureRtpScanDto.ScanConfigDto.RealTimeScanConfig.HandlingType == RealTimeHandlingType.EventBased;
        var isGraphStorage = request.Storage.StorageType.VendorType == StorageVendorType.SharepointOnline;

        return isPushHandling && isGraphStorage;
    }
}
