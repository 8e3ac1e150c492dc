/*
 * Deletes a storage in response to a MediatR request after a series of guards, then cleans up what
 * depended on it. Handle loads the storage and rejects it if it is missing or its protocol type is
 * disabled. ValidateWorkflows then requests workflows over the event bus and refuses the delete if
 * any Move or Copy remediation targets the storage or has an unreadable configuration. Only after
 * the database row is removed does the handler invalidate the cache entry, delete the storage's
 * scheduled scans and write the removal log. Guard failures come back as responses built by the
 * CreateErrorResponse overloads rather than as exceptions.
 */
using Microsoft.Extensions.Caching.Distributed;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Linq;
using System.Text.Json;

namespace jalridex.mdss.storages.service;
using WorkflowDto = jalridex.mdss.core.infrastructure.WorkflowDto;

/// <summary>
/// Dependencies arrive through the primary constructor and are copied into fields. Every RPC this
/// handler publishes carries the tenant id from the event bus tenant provider.
/// </summary>
internal sealed class DeleteStorageCommandHandler(
    IEventBusService eventBusService,
    IStorageRepository storageRepository,
    IStorageLogService storageLogService,
    ICachedProvider<NewStorage> storageCachedProvider,
    IEventBusTenantProvider eventBusTenantProvider)
    : IRequestHandler<DeleteStorageCommandRequest, DeleteStorageCommandResponse>
{
    private IEventBusService _eventBusService = eventBusService;
    private IStorageRepository _storageRepository = storageRepository;
    private IStorageLogService _storageLogService = storageLogService;
    private ICachedProvider<NewStorage> _storageCachedProvider = storageCachedProvider;
    private IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task<DeleteStorageCommandResponse> Handle(DeleteStorageCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Checked before the first repository call, so a request that is already cancelled reads
        // and changes nothing.
        cancellationToken.ThrowIfCancellationRequested();

        var storage = await _storageRepository.GetById(request.StorageId, cancellationToken);

        // A missing storage ends the request as NotFound before any workflow or database work is
        // done.
        if (storage == null)
        {
            Log.Error($"Storage cannot be deleted. Storage with id {request.StorageId} was not found.", request.StorageId);
            return CreateErrorResponse(HandlerResponse.ResultType.NotFound, "REST_API_MSG_DELETE_STORAGE_FAILED_STORAGE_NOT_FOUND", "Unable to delete storage. The requested storage was not found in the database");
        }

        // Built once from the loaded entity and reused by later log calls, which pass the template
        // and its data objects to Serilog separately.
        var logInfo = storage.ToDto().GetLogInfo();

        // The protocol check runs before the workflow scan, so a disabled storage type is rejected
        // without any event bus traffic.
        if (!storage.ProtocolType.IsProtocolTypeEnabled())
        {
            Log.Error($"Storage {logInfo.Template} cannot be deleted. Storage type is not enabled.", logInfo.DataObjects);
            return CreateErrorResponse(HandlerResponse.ResultType.ValidationError, "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED", "Unable to perform action. The requested storage type is not enabled.");
        }

        // validate if Storage is used by workflows
        var (success, errorResponse) = await ValidateWorkflows(request.StorageId, cancellationToken);
        if (!success)
        {
            // errorResponse is not null here, because every failing path in ValidateWorkflows
            // supplies a response. This overload copies it into a fresh response and turns null
            // message parameters into an empty collection.
            return CreateErrorResponse(errorResponse!);
        }

        // A false return stops the request before any cleanup. Once the delete succeeds, the later
        // steps do not restore the row.
        bool dbRemove = await _storageRepository.Delete(request.StorageId, cancellationToken);

        if (!dbRemove)
        {
            Log.Error($"Storage {logInfo.Template} could not be removed from the database.", logInfo.DataObjects);

            return CreateErrorResponse(HandlerResponse.ResultType.ValidationError, "REST_API_MSG_DELETE_STORAGE_FAILED_CANNOT_REMOVE_DB_ENTRY", "Unable to delete storage. There was a problem with the database");
        }

        // The cache entry is dropped only after a successful delete, so a failed delete leaves the
        // cache as it was.
        var result = await _storageCachedProvider.InvalidateEntry(request.StorageId, cancellationToken);

        // A failed scan lookup is only logged inside RemoveScheduledScansOfStorage, and the
        // handler still goes on to report Success.
        await RemoveScheduledScansOfStorage(storage, cancellationToken);

        Log.Information($"Storage {logInfo.Template} was successfully removed", logInfo.DataObjects);

        // The audit entry uses the entity loaded before the delete, since the database row no
        // longer exists.
        await _storageLogService.LogRemoveStorage(storage.ToDto(), request.UserInfo, cancellationToken);

        return new DeleteStorageCommandResponse { Result = HandlerResponse.ResultType.Success };
    }

    /// <summary>
    /// Finds the scheduled scans tied to the storage by filtering on its id, then deletes all of
    /// them with a single RPC that carries their ids.
    /// </summary>
    private async Task RemoveScheduledScansOfStorage(StorageSql storage, CancellationToken cancellationToken)
    {
        var getScheduledScanResponse = await _eventBusService.PublishScheduledScanDbQueryRpcEvent(new ScheduledScanDbQueryEvent
        {
            Filter = new GetScheduledScanEventFilter { StorageId = storage.Id },
            QueryToCall = GetScheduledScanQueryToCall.GetByEventFilter,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // A non-success result or a missing list skips the deletion. An empty list still sends a
        // delete event, with no ids in it.
        if (getScheduledScanResponse.Result != RpcResponse.ResultType.Success || getScheduledScanResponse.ScheduledScans == null)
        {
            Log.Information("Could not retreive scheduled scans to delete for storage {StorageId}", storage.Id);
            return;
        }

        var scheduledScanIds = getScheduledScanResponse.ScheduledScans.Select(scan => scan.Id).ToList();

        await _eventBusService.PublishDeleteScheduledScanRpcEvent(
        new DeleteScheduledScanEvent
        {
            ScheduledScanIds = scheduledScanIds,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    private static DeleteStorageCommandResponse CreateErrorResponse(HandlerResponse.ResultType resultType, string responseKey, string responseMessage)
    {
        return new DeleteStorageCommandResponse
        {
            Result = resultType,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }

    /// <summary>
    /// Used for responses already shaped by the validators. Null message parameters become an empty
    /// collection.
    /// </summary>
    private static DeleteStorageCommandResponse CreateErrorResponse(HandlerResponse response)
    {
        return new DeleteStorageCommandResponse
        {
            Result = response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            ResponseMessageParams = response.ResponseMessageParams ?? []
        };
    }

    /// <summary>
    /// The RPC result is cast by numeric value, so both ResultType enums must keep the same numbers
    /// for the same outcome.
    /// </summary>
    private static DeleteStorageCommandResponse CreateErrorResponse(RpcResponse response)
    {
        return new DeleteStorageCommandResponse
        {
            Result = (HandlerResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            ResponseMessageParams = response.ResponseMessageParams ?? []
        };
    }

    /// <summary>
    /// Requests workflows with a MultipleWorkflowsFilter that has no fields set and checks them in
    /// order, stopping at the first failure. An empty workflow list passes.
    /// </summary>
    private async Task<(bool Success, DeleteStorageCommandResponse? Response)> ValidateWorkflows(string storageId, CancellationToken cancellationToken)
    {
        var workflowsResponse = await _eventBusService.PublishGetWorkflows(new GetMultipleWorkflowsEvent
        {
            MultipleWorkflowsFilter = new MultipleWorkflowsFilter(),
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // A failed workflow query blocks the delete, because no check can be made. The reply's
        // result, key and message are passed on.
        if (workflowsResponse.Result != RpcResponse.ResultType.Success || workflowsResponse.Workflows == null)
        {
            return (false, CreateErrorResponse(workflowsResponse));
        }

        foreach (var workflow in workflowsResponse.Workflows)
        {
            var validationResult = ValidateWorkflow(workflow, storageId);
            if (!validationResult.Success)
            {
                return (false, validationResult.Response);
            }
        }

        return (true, null);
    }

    /// <summary>
    /// Only Move and Copy remediations are inspected, because only their configuration is parsed
    /// for a destination storage. For example, deleting storage "st-7" fails when a Copy
    /// remediation's destination Id is "st-7". The error then names that remediation's workflowId
    /// and remediationId.
    /// </summary>
    private static (bool Success, DeleteStorageCommandResponse? Response) ValidateWorkflow(WorkflowDto workflow, string storageId)
    {
        var remediations = workflow.Remediations.Where(x => x.HandlingType == RemediationHandlingType.Move || x.HandlingType == RemediationHandlingType.Copy);
        foreach (var remediation in remediations)
        {
            var moveCopyRemediationConfig = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);
            // An unparsable configuration fails the whole check, even when it would not reference
            // this storage.
            if (moveCopyRemediationConfig == null)
            {
                var errorResponse = CreateErrorResponse(HandlerResponse.ResultType.ValidationError, "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION", "Remediation configuration in invalid.");
                errorResponse.ResponseMessageParams.Add("workflowId", remediation.WorkflowId);
                errorResponse.ResponseMessageParams.Add("remediationId", remediation.Id);
                return (false, errorResponse);
            }

            // Ordinary string equality, so ids must match exactly, including case.
            if (moveCopyRemediationConfig.DestinationStorageInformation.Id == storageId)
            {
                var errorResponse = CreateErrorResponse(HandlerResponse.ResultType.ValidationError, "REST_API_MSG_FAILED_TO_DELETE_STORAGE_USED_AS_DESTINATION",
                "Failed to delete storage because it is used as destination in one or more workflows. Please review the workflow configurations before deleting the storage.");
                errorResponse.ResponseMessageParams.Add("workflowId", remediation.WorkflowId);
                errorResponse.ResponseMessageParams.Add("remediationId", remediation.Id);
                return (false, errorResponse);
            }
        }

        return (true, null);
    }
}
