/*
 * Forwards an on-demand reprocess request through the mediator in one of two forms: an
 * OnDemandScanCommandRequest for a chosen set of file IDs, or an
 * OnDemandFilteredScanCommandRequest for a file enumeration filter. A running resident scan with
 * the same workflow ID and a non-blank first password goes straight to the file-ID path with no
 * state change, while any other running scan is rejected. Otherwise the request must pass the
 * resident polling limit check and the null checks. Then the scan is persisted as running with a
 * new execution ID, and only after that is the downstream command sent. The downstream Result,
 * ResponseKey and ResponseMessage are returned as they are.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class OnDemandReprocessCommandHandler : IRequestHandler<OnDemandReprocessCommandRequest, OnDemandReprocessCommandResponse>
{
    private readonly IMediator _mediator;
    private readonly ILogger<OnDemandReprocessCommandHandler> _logger;
    private readonly ICloudRtpPollingLimitValidator _cloudRtpPollingLimitValidator;

    public OnDemandReprocessCommandHandler(IMediator mediator, ILogger<OnDemandReprocessCommandHandler> logger, ICloudRtpPollingLimitValidator cloudRtpPollingLimitValidator)
    {
        _mediator = mediator;
        _logger = logger;
        // Only this dependency is checked at construction, so a missing validator fails when the
        // handler is created rather than on the first resident request.
        _cloudRtpPollingLimitValidator = cloudRtpPollingLimitValidator ?? throw new ArgumentNullException(nameof(cloudRtpPollingLimitValidator));
    }

    /// <summary>
    /// The order of checks matters: the running-RTP rescan shortcut is tested before the generic
    /// "already running" rejection, otherwise that rescan would always be refused.
    /// </summary>
    public async Task<OnDemandReprocessCommandResponse> Handle(OnDemandReprocessCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = request.Scan;

        if (ShouldRescanEncryptedFilesInRunningRtpScan(request, scan))
        {
            // This path skips the polling limit check and MarkScanRunningAndSetWorkflowId, because
            // the scan is already running under this workflow.
            return await HandleMultiSelectFileReprocess(request, scan, cancellationToken);
        }

        if (scan.ScanningState == ScanningState.Running)
        {
            LogScanCurrentlyRunning(scan.Id);
            return new OnDemandReprocessCommandResponse() { Result = HandlerResponse.ResultType.Error };
        }

        // A null result means "allowed to proceed". A non-null result is an error response to
        // return directly.
        var cloudPollingLimitValidationResult = await ValidateCloudPollingLimit(request, cancellationToken);
        if (cloudPollingLimitValidationResult != null)
        {
            return cloudPollingLimitValidationResult;
        }

        // The request type is validated before the scan is persisted as running, so a null FileIds
        // or null filter returns an error without marking the scan running.
        if (request.ReprocessType == OnDemandReprocessType.MultiSelectFileReprocess && request.FileIds == null)
        {
            LogFileIdsNull();
            return new OnDemandReprocessCommandResponse() { Result = HandlerResponse.ResultType.Error };
        }

        if (request.ReprocessType != OnDemandReprocessType.MultiSelectFileReprocess && request.FileEnumerationFilter == null)
        {
            LogFileEnumerationFilterNull();
            return new OnDemandReprocessCommandResponse() { Result = HandlerResponse.ResultType.Error };
        }

        // The returned scan is the same instance, now mutated, and it is the one handed to the
        // downstream command.
        scan = await MarkScanRunningAndSetWorkflowId(request, scan, cancellationToken);

        if (request.ReprocessType == OnDemandReprocessType.MultiSelectFileReprocess)
        {
            return await HandleMultiSelectFileReprocess(request, scan, cancellationToken);
        }
        else
        {
            if (request.FileEnumerationFilter == null)
            {
                LogFileEnumerationFilterNull();
                return new OnDemandReprocessCommandResponse() { Result = HandlerResponse.ResultType.Error };
            }
            var filteredScanRequest = new OnDemandFilteredScanCommandRequest
            {
                Scan = scan,
                StorageProtocolType = request.StorageProtocolType,
                WorkflowId = request.WorkflowId,
                Passwords = request.Passwords,
                FilterParameters = request.FileEnumerationFilter,
                UserInfo = request.UserInfo,
            };

            // The filtered handler may still return an error after the scan was persisted as
            // running here, and that error is passed through as is.
            var filteredScanResult = await _mediator.Send(filteredScanRequest, cancellationToken);

            if (filteredScanResult.Result != HandlerResponse.ResultType.Success)
            {
                LogOnDemandFilteredScanFailed(scan.Id);
            }

            return new OnDemandReprocessCommandResponse
            {
                Result = filteredScanResult.Result,
                ResponseKey = filteredScanResult.ResponseKey,
                ResponseMessage = filteredScanResult.ResponseMessage
            };
        }
    }

    /// <summary>
    /// Non-resident scans always pass. For resident scans, the validator decides based on the
    /// real-time handling type, which may be null when RealTimeScanConfig is absent.
    /// </summary>
    private async Task<OnDemandReprocessCommandResponse?> ValidateCloudPollingLimit(OnDemandReprocessCommandRequest request, CancellationToken ct)
    {
        if (request.Scan.ScanType != ScanType.Resident)
            return null;

        // Uses ?. only on RealTimeScanConfig, so ScanConfigDto itself is read without a null
        // check.
        var handlingType = request.Scan.ScanConfigDto.RealTimeScanConfig?.HandlingType;
        if (!await _cloudRtpPollingLimitValidator.IsLimitReached(handlingType, ct))
            return null;

        return new OnDemandReprocessCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = "Failed to start RTP scan. The maximum number of running polling RTP scans has been reached.",
            ResponseKey = "REST_API_MSG_START_RTP_SCAN_FAILED_MAX_RUNNING_POLLING_RTP_SCANS_REACHED"
        };
    }

    /// <summary>
    /// All three must hold. The workflow comparison ignores case, so "WF-1" and "wf-1" match, and
    /// two null workflow IDs also compare equal.
    /// </summary>
    private static bool ShouldRescanEncryptedFilesInRunningRtpScan(OnDemandReprocessCommandRequest request, ScanDto scan)
    {
        return IsRunningRtpScan(scan) && HasValidPasswords(request.Passwords) && string.Equals(scan.WorkflowId, request.WorkflowId, StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasValidPasswords(IEnumerable<string> passwords)
    {
        return passwords != null && HasNonEmptyFirstPassword(passwords);
    }

    /// <summary>
    /// Only the first element is examined. ["", "secret"] gives false, ["secret", ""] gives true,
    /// and an empty sequence gives false because MoveNext fails.
    /// </summary>
    private static bool HasNonEmptyFirstPassword(IEnumerable<string> passwords)
    {
        // The enumerator is disposed by the using declaration when the method returns.
        using var enumerator = passwords.GetEnumerator();
        return enumerator.MoveNext() && !string.IsNullOrWhiteSpace(enumerator.Current);
    }

    private static bool IsRunningRtpScan(ScanDto scan)
    {
        return scan.ScanType == ScanType.Resident && scan.ScanningState == ScanningState.Running;
    }

    /// <summary>
    /// Shared by both the running-RTP shortcut and the normal multi-select path, so it repeats the
    /// FileIds null check for the shortcut, which has not checked it yet.
    /// </summary>
    private async Task<OnDemandReprocessCommandResponse> HandleMultiSelectFileReprocess(OnDemandReprocessCommandRequest request, ScanDto scan, CancellationToken cancellationToken)
    {
        if (request.FileIds == null)
        {
            LogFileIdsNull();
            return new OnDemandReprocessCommandResponse() { Result = HandlerResponse.ResultType.Error };
        }

        var scanRequest = new OnDemandScanCommandRequest
        {
            FileIds = request.FileIds,
            Scan = scan,
            StorageProtocolType = request.StorageProtocolType,
            Passwords = request.Passwords,
            UserInfo = request.UserInfo,
            WorkflowId = request.WorkflowId,
        };
        var scanResult = await _mediator.Send(scanRequest, cancellationToken);

        if (scanResult.Result != HandlerResponse.ResultType.Success)
        {
            LogOnDemandScanFailed(scan.Id);
        }

        return new OnDemandReprocessCommandResponse
        {
            Result = scanResult.Result,
            ResponseKey = scanResult.ResponseKey,
            ResponseMessage = scanResult.ResponseMessage
        };
    }

    /// <summary>
    /// Mutates the caller's ScanDto in place and persists the same values through
    /// UpdateScanCommandRequest, so the in-memory scan and the stored scan agree before any work is
    /// dispatched.
    /// </summary>
    private async Task<ScanDto> MarkScanRunningAndSetWorkflowId(OnDemandReprocessCommandRequest request, ScanDto scan, CancellationToken cancellationToken)
    {
        scan.DiscoveryState = DiscoveryState.Running;
        scan.ScanningState = ScanningState.Running;
        // A version 7 GUID is time-ordered, so execution IDs created later sort after earlier
        // ones.
        scan.ExecutionId = Guid.CreateVersion7().ToString();
        scan.WorkflowId = request.WorkflowId; // Set the workflow ID provided in the request
        if (scan.ScanType == ScanType.Resident)
        {
            // A resident scan's real-time config is switched on only when the config object
            // exists. Otherwise, the null ScanConfigDto is sent in the update as is.
            if (scan.ScanConfigDto?.RealTimeScanConfig != null)
            {
                scan.ScanConfigDto.RealTimeScanConfig.IsEnabled = true;
            }
        }

        var updateCommand = new UpdateScanCommandRequest()
        {
            Scan = new UpdateScanDto()
            {
                ScanId = scan.Id,
                DiscoveryState = scan.DiscoveryState,
                ScanningState = scan.ScanningState,
                ExecutionId = scan.ExecutionId,
                WorkflowId = request.WorkflowId,
                ScanConfigDto = scan.ScanConfigDto,
            },
            UserInfo = request.UserInfo
        };

        // The update's response is not read, so this method returns the mutated scan whatever the
        // update's outcome.
        await _mediator.Send(updateCommand, cancellationToken);
        return scan;
    }

    /// <summary>
    /// Logged at Warning rather than Error, since a running scan is an expected state, not a fault.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Scan with ID {ScanId} is currently running. Cannot reprocess at this time.")]
    partial void LogScanCurrentlyRunning(string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "FileIds cannot be null for MultiSelectFileReprocess.")]
    partial void LogFileIdsNull();

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to start on-demand scan for reprocessing for scan {ScanId}.")]
    partial void LogOnDemandScanFailed(string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "FileEnumerationFilter cannot be null for FilteredReprocess.")]
    partial void LogFileEnumerationFilterNull();

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to start on-demand filtered scan for reprocessing for scan {ScanId}.")]
    partial void LogOnDemandFilteredScanFailed(string scanId);
}
