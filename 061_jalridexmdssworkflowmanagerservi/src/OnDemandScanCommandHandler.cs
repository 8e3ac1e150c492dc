/*
 * Carries out an on-demand scan command by looking up the scan's storage, and then that storage's
 * account, from read caches. When the requested workflow differs from the scan's current one, it
 * records a workflow snapshot. It then publishes a discovery event limited to the requested file
 * IDs and records a process status for the storage and scan. The lookups and the snapshot run
 * before anything is published, so when they fail they return an error response and no event is
 * sent. Only the publish and status steps are wrapped in exception handling, so exceptions from
 * the lookups or the snapshot command propagate to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class OnDemandScanCommandHandler(
    ILogger<OnDemandScanCommandHandler> logger,
    IEventBusService eventBusService,
    IProcessLogService processLogService,
    IReadCachedProvider<NewStorage> storageCachedProvider,
    IReadCachedProvider<AccountDto> accountCachedProvider,
    IEventBusTenantProvider eventBusTenantProvider,
    IMediator mediator) : IRequestHandler<OnDemandScanCommandRequest, OnDemandScanCommandResponse>
{
    private const int OnDemand = 2; // ObjectDiscoveryType.OnDemand from Database Service

    public async Task<OnDemandScanCommandResponse> Handle(OnDemandScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Get required entities
        var storage = await storageCachedProvider.GetById(request.Scan.StorageId, cancellationToken);
        // A missing storage stops the command here, because the account lookup needs
        // storage.AccountId.
        if (storage == null)
        {
            LogStorageNotFound(request.Scan.StorageId, request.Scan.Id);
            return CreateErrorResponse("Storage not found");
        }

        var account = await accountCachedProvider.GetById(storage.AccountId, cancellationToken);
        if (account == null)
        {
            LogAccountNotFound(storage.AccountId, request.Scan.Id);
            return CreateErrorResponse("Account not found");
        }

        // Create workflow snapshot for the scan
        if (!string.Equals(request.Scan.WorkflowId, request.WorkflowId, StringComparison.OrdinalIgnoreCase))
        {
            // The comparison ignores case, so a scan on "wf1" that is asked to run "WF1" skips the
            // snapshot. Only a different workflow id reaches this request, which is stamped with
            // the current UTC time as the scan start.
            var addWorkflowSnapshotRequest = new AddScanWorkflowSnapshotCommandRequest
            {
                ScanId = request.Scan.Id,
                WorkflowId = request.WorkflowId,
                ScanStartTime = DateTime.UtcNow,
                Storage = storage,
                Account = account
            };

            var workflowResponse = await mediator.Send(addWorkflowSnapshotRequest, cancellationToken);
            // A failed snapshot aborts before publishing, so no discovery event goes out for a
            // workflow that was not attached to the scan.
            if (workflowResponse.Result != HandlerResponse.ResultType.Successful)
            {
                LogWorkflowSnapshotCreationFailed(request.Scan.Id, request.WorkflowId);
                return CreateErrorResponse("Failed to create workflow snapshot");
            }
        }

        // The event takes its tenant from the injected tenant provider and its priority from the
        // scan. Publishing comes before the status write, so if LogProcessStatus throws, the event
        // has already been sent but the caller still gets an error response.
        try
        {
            // Publish event to trigger database discovery service only for specific files
            await eventBusService.PublishOnDemandDiscoveryEvent(new OnDemandDiscoveryEvent
            {
                ScanId = request.Scan.Id,
                FileIds = request.FileIds,
                UserInfo = request.UserInfo,
                WorkflowId = request.WorkflowId,
                DiscoveryInformation = new ObjectDatabaseDiscoveryInformation()
                {
                    ObjectDiscoveryType = OnDemand,
                    StorageProtocolType = request.StorageProtocolType,
                    Passwords = request.Passwords,
                    DiscoveryMode = DiscoveryMode.Database
                },
                MessagePriority = request.Scan.Priority,
                TenantId = eventBusTenantProvider.TenantId
            }, cancellationToken);

            LogOnDemandScanInitiated(request.Scan.Id, request.WorkflowId);

            // We need to record the time from where we can connect to the database to when a file is created, 
            // in order to distribute the aggregate data to the proper aggregate partition.
            await processLogService.LogProcessStatus(storage, request.Scan, 0, cancellationToken);

            return new OnDemandScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Successful,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter lets OperationCanceledException propagate, so a cancellation is
            // not reported as a failed scan. Any other exception has its message copied into the
            // response text.
            LogOnDemandScanFailed(ex, request.Scan.Id, request.WorkflowId);
            return CreateErrorResponse($"Failed to initiate scan: {ex.Message}");
        }
    }

    // Logging methods using source generator pattern
    [LoggerMessage(Level = LogLevel.Error, Message = "Storage with ID {StorageId} not found for scan {ScanId}")]
    private partial void LogStorageNotFound(string storageId, string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Account with ID {AccountId} not found for scan {ScanId}")]
    private partial void LogAccountNotFound(string accountId, string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to create workflow snapshot for scan {ScanId} with workflow {WorkflowId}")]
    private partial void LogWorkflowSnapshotCreationFailed(string scanId, string workflowId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Successfully initiated on-demand scan for files in scan {ScanId} with workflow {WorkflowId}")]
    private partial void LogOnDemandScanInitiated(string scanId, string workflowId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to initiate on-demand scan for files in scan {ScanId} with workflow {WorkflowId}")]
    private partial void LogOnDemandScanFailed(Exception ex, string scanId, string workflowId);

    // Helper method to create error responses
    private static OnDemandScanCommandResponse CreateErrorResponse(string message)
    {
        // Every error response shares one response key and differs only in its message text, so a
        // caller that reads only ResponseKey cannot tell the failure causes apart.
        return new OnDemandScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = message,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
        };
    }
}
