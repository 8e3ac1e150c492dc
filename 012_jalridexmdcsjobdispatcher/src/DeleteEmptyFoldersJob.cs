/*
 * Finds in-progress MTH, SH and SHFile scans through an event-bus RPC and publishes a
 * delete-empty-folders event for each scan whose workflow has an enabled DeleteEmptyFolder
 * remediation. DoJob times the run and calls Execute, which handles each scan in sequence: it
 * fetches the storage, then the workflow, then publishes the event. A scan with no storage, a
 * failed workflow lookup or no enabled remediation is skipped, and the loop goes on to the next
 * scan.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using Quartz;

namespace jalridex.mdcs.job.dispatcher;

[DisallowConcurrentExecution]
internal sealed class DeleteEmptyFoldersJob(IEventBusService eventBusService, MediatR.IMediator mediator, ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider)
    : MultiTenantJob(mediator, tenantProvider), IDeleteEmptyFoldersJob
{
    protected override TimeSpan RunInterval => TimeSpan.FromMinutes(10);
    protected override string JobName => nameof(DeleteEmptyFoldersJob);
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        // Checking before the timing scope opens means a run that is already cancelled throws
        // without starting the timer.
        cancellationToken.ThrowIfCancellationRequested();

        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        var rpcEventArgs = new GetScanEvent
        {
            Filter = new()
            {
                ScanType = [ScanType.MTH, ScanType.SH, ScanType.SHFile], // Scheduled Hash scans also count as the scan content is static ( now supported ) 
                ScanningState = [ScanningState.IN_PROGRESS]
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId
        };

        var rpcResult = await eventBusService.PublishGetAllPaginatedScansRpcEvent(rpcEventArgs, cancellationToken);

        // A null scan list is treated like a failed RPC: the whole run ends after one error log,
        // and no scan is processed.
        if (rpcResult.Result is not RpcResponse.ResultType.Success || rpcResult.Scans == null)
        {
            Log.Error($"Failed to retrieve scans for job {nameof(DeleteEmptyFoldersJob)}");
            return;
        }

        foreach (var scan in rpcResult.Scans)
        {
            var storageRequest = new StorageDbQueryEvent()
            {
                DbQueryType = StorageDbQueryType.GetById,
                Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(scan.StorageId)),
                TenantId = eventBusTenantProvider.TenantId
            };
            // The RPC result status is not checked here; only a null deserialized storage causes a
            // skip, with the scan's log template and data attached.
            var storage = JsonParser<NewStorage>.Deserialize(
                (await eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(storageRequest, cancellationToken)).Content);

            if (storage is null)
            {
                var log = scan.GetLogInfo();
                Log.Error($"Skipping delete empty folders remediation for scan ({log.Template}) due to missing storage.", log.DataObjects);
                continue;
            }

            var getWorkflowEvent = new GetSingleWorkflowEvent()
            {
                SingleWorkflowFilter = new SingleWorkflowFilter()
                {
                    WorkflowId = scan.WorkflowId,
                },
                TenantId = eventBusTenantProvider.TenantId
            };

            var workflowRpcResponse = await eventBusService.PublishRpc<GetSingleWorkflowEvent, GetWorkflowRpcResponse>(
                getWorkflowEvent, cancellationToken);

            // The null-conditional on Workflow turns a missing workflow into a null remediation,
            // so that scan is skipped. Only the first DeleteEmptyFolder remediation is looked at,
            // so if it is disabled, any later one of that type is ignored.
            var deleteEmptyFolderRemediation = workflowRpcResponse.Workflow?.Remediations.FirstOrDefault(r => r.Type == RemediationType.DeleteEmptyFolder);
            if (workflowRpcResponse.Result is not RpcResponse.ResultType.Success ||
                deleteEmptyFolderRemediation == null || !deleteEmptyFolderRemediation.IsEnabled)
                continue;

            var deleteEvent = new DeleteEmptyFoldersEvent()
            {
                Scan = scan,
                Storage = storage,
                ShouldDeleteEntries = scan.ScanType is ScanType.SHFile, // Files are already downloaded, we can delete the path now
                TenantId = eventBusTenantProvider.TenantId
            };

            // Events are awaited one by one, so an exception here stops the remaining scans for
            // this run.
            await eventBusService.PublishDeleteEmptyFoldersEvent(deleteEvent, cancellationToken);
        }
    }
}
