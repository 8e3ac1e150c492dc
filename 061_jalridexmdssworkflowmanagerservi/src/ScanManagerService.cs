/*
 * Subscribes to the event bus and turns each incoming scan message into a MediatR request, a
 * pipeline call or an IEventHandler call. Two wrappers do the shared work. Consume, for one-way
 * messages, opens a tenant scope and logs any failure. Rpc, for request-reply messages, does the
 * same but answers a failure with a generic Failure reply. ToRpc copies a handler's result, key,
 * message and parameters into the reply type. Messages reach the handlers only after Start has
 * subscribed them.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Bridges the scan, real-time scan, scheduled scan, statistics, storage/account update and
/// cleanup-job messages to MediatR requests, pipelines and event handlers. Each message gets its
/// own tenant-bound DI scope; RPC failures come back as a generic error reply.
/// </summary>
internal sealed class ScanManagerService(
    IServiceScopeFactory serviceScopeFactory,
    IEventBusService eventBusService,
    IScanCleanupJobHandler scanCleanupJobHandler,
    IObjectIdentityCleanupJobHandler objectIdentityCleanupJobHandler,
    IFilePartitionCleanupJobHandler filePartitionCleanupJobHandler) : IScanManagerService
{
    /// <summary>
    /// Scan-completed commands run as this fixed user, with the same system constant as both id and
    /// name.
    /// </summary>
    private static readonly UserInfo SystemUserInfo = new() { UserId = SystemConstants.SystemUser, UserName = SystemConstants.SystemUser };

    /// <summary>
    /// Subscriptions are made one after another, so if one throws, the ones after it are never
    /// registered.
    /// </summary>
    public async Task Start(CancellationToken cancellationToken)
    {
        await eventBusService.SubscribeToStartScanEvent(StartScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToStopScanEvent(StopScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToUpdateScanEvent(UpdateScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToDeleteScanEvent(DeleteScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToGetScanEvent(GetScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToScanCompletedEvent(ScanCompletedEventHandler, cancellationToken);
        await eventBusService.SubscribeToCreateRtpScanEvent(CreateRtpScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToConfigureRtpScanEvent(ConfigureRtpScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToDeleteRtpScanEvent(DeleteRtpScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToCreateScheduledScanEvent(CreateScheduledScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToUpdateScheduledScanEvent(UpdateScheduledScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToDeleteScheduledScanEvent(DeleteScheduledScanEventHandler, cancellationToken);
        await eventBusService.SubscribeToScheduledScanDbQueryEvent(ScheduledScanDbQueryEventHandler, cancellationToken);
        // Reprocess requests bypass MediatR and go straight to the registered IEventHandler for
        // OnDemandReprocessEvent, still under Rpc's error handling.
        await eventBusService.SubscribeToOnDemandReprocessEvent((message, ct) =>
            Rpc(message.TenantId, "reprocess scan", sp => sp.GetRequiredService<IEventHandler<OnDemandReprocessEvent, OnDemandReprocessRpcResponse>>().Handle(message, ct), ct), cancellationToken);
        // These four use the generic Consume overload, which resolves IEventHandler for the event
        // type and logs failures under the event type's name.
        await eventBusService.SubscribeToStatisticsAcknowledgementEvent(Consume<StatisticsAcknowledgementEvent>, cancellationToken);
        await eventBusService.SubscribeToTriggerStatisticsOrchestrationEvent(Consume<TriggerStatisticsOrchestrationEvent>, cancellationToken);
        await eventBusService.SubscribeToStorageUpdatedEvent(Consume<StorageUpdatedEvent>, cancellationToken);
        await eventBusService.SubscribeToAccountUpdatedEvent(Consume<AccountUpdatedEvent>, cancellationToken);
        // Cleanup jobs go to the injected handlers directly, without Consume or Rpc; each of those
        // handlers opens its own tenant scope.
        await eventBusService.SubscribeToExecuteScanCleanupJobEvent(scanCleanupJobHandler.Handle, cancellationToken);
        await eventBusService.SubscribeToExecuteObjectIdentityCleanupJobEvent(objectIdentityCleanupJobHandler.Handle, cancellationToken);
        await eventBusService.SubscribeToExecuteFilePartitionCleanupJobEvent(filePartitionCleanupJobHandler.Handle, cancellationToken);
    }

    /// <summary>
    /// Copies the message fields into a StartScanCommandRequest. The reply takes ScanId from the
    /// handler's response and gets the result fields through ToRpc.
    /// </summary>
    private Task<StartScanRpcResponse> StartScanEventHandler(StartScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "start scan", async sp =>
        {
            var response = await sp.GetRequiredService<IMediator>().Send(new StartScanCommandRequest
            {
                StorageId = message.StorageId,
                Name = message.Name,
                ScanScheduleId = message.ScanScheduleId,
                ScanType = message.ScanType,
                ScanPartition = message.ScanPartition,
                AdditionalProperties = message.AdditionalProperties,
                WorkflowId = message.WorkflowId,
                ScanConfigDto = message.ScanConfigDto,
                MdssBaseUrl = message.MdssBaseUrl,
                UserInfo = message.UserInfo
            }, cancellationToken);
            return ToRpc(response, new StartScanRpcResponse { ScanId = response.ScanId });
        }, cancellationToken);

    /// <summary>
    /// Stopping is sent as a StopScanCommandRequest with ScanningState forced to Cancelled, and the
    /// command's outcome is not reported back.
    /// </summary>
    private Task StopScanEventHandler(StopScanEvent message, CancellationToken cancellationToken) =>
        Consume(message.TenantId, "stop scan", sp => sp.GetRequiredService<IMediator>().Send(new StopScanCommandRequest
        {
            ScanId = message.ScanId,
            ScanningState = ScanningState.Cancelled,
            UserInfo = message.UserInfo
        }, cancellationToken), cancellationToken);

    /// <summary>
    /// The reply carries only the handler's result, key, message and parameters.
    /// </summary>
    private Task<UpdateScanRpcResponse> UpdateScanEventHandler(UpdateScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "update scan", async sp => ToRpc(await sp.GetRequiredService<IMediator>().Send(
            new UpdateScanCommandRequest { Scan = message.Scan, UserInfo = message.UserInfo }, cancellationToken), new UpdateScanRpcResponse()), cancellationToken);

    /// <summary>
    /// Deletes run one scan at a time in one scope. If one throws, Consume logs it and the
    /// remaining scans in the message are not deleted.
    /// </summary>
    private Task DeleteScanEventHandler(DeleteScanEvent message, CancellationToken cancellationToken) =>
        Consume(message.TenantId, "delete scan", async sp =>
        {
            foreach (var scan in message.Scans)
            {
                await sp.GetRequiredService<IMediator>().Send(new DeleteScanCommandRequest
                {
                    Storage = message.Storage,
                    ScanId = scan.ScanId,
                    OnDemandDeleteHandling = scan.DeleteHandling,
                    UserInfo = message.UserInfo
                }, cancellationToken);
            }
        }, cancellationToken);

    /// <summary>
    /// Filter and QueryToCall are passed through unchanged, and Scans and TotalCount are copied
    /// into the reply.
    /// </summary>
    private Task<GetScanEventRpcResponse> GetScanEventHandler(GetScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "get scans", async sp =>
        {
            var response = await sp.GetRequiredService<IMediator>().Send(new GetScanCommandRequest
            {
                GetScanEvent = message.Filter,
                QueryToCall = message.QueryToCall
            }, cancellationToken);
            return ToRpc(response, new GetScanEventRpcResponse { Scans = response.Scans, TotalCount = response.TotalCount });
        }, cancellationToken);

    /// <summary>
    /// The command always runs as SystemUserInfo.
    /// </summary>
    private Task ScanCompletedEventHandler(ScanCompletedEvent message, CancellationToken cancellationToken) =>
        Consume(message.TenantId, "complete scan", sp => sp.GetRequiredService<IMediator>().Send(new ScanCompletedCommandRequest
        {
            ScanId = message.ScanId,
            ScanningState = message.ScanningState,
            UserInfo = SystemUserInfo
        }, cancellationToken), cancellationToken);

    /// <summary>
    /// Creation mirrors StartScanEventHandler but sends no ScanScheduleId or MdssBaseUrl.
    /// </summary>
    private Task<CreateRtpScanRpcResponse> CreateRtpScanEventHandler(CreateRtpScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "create real-time scan", async sp =>
        {
            var response = await sp.GetRequiredService<IMediator>().Send(new CreateRtpScanCommandRequest
            {
                StorageId = message.StorageId,
                WorkflowId = message.WorkflowId,
                Name = message.Name,
                ScanPartition = message.ScanPartition,
                AdditionalProperties = message.AdditionalProperties,
                ScanConfigDto = message.ScanConfigDto,
                UserInfo = message.UserInfo
            }, cancellationToken);
            return ToRpc(response, new CreateRtpScanRpcResponse { ScanId = response.ScanId });
        }, cancellationToken);

    /// <summary>
    /// The storage is loaded from the read cache first. An unknown id returns NotFound without
    /// sending any command.
    /// </summary>
    private Task<ConfigureRtpScanRpcResponse> ConfigureRtpScanEventHandler(ConfigureRtpScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "configure real-time scan", async sp =>
        {
            var storage = await sp.GetRequiredService<IReadCachedProvider<NewStorage>>().GetById(message.StorageId, cancellationToken);
            if (storage == null)
            {
                return new ConfigureRtpScanRpcResponse
                {
                    Result = RpcResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_START_SCAN_FAILED_INVALID_STORAGE_ID",
                    ResponseMessage = "We were unable to start the scan because the provided Storage ID is invalid."
                };
            }

            // The account is looked up by the storage's AccountId and handed to the command as the
            // cache returns it.
            var account = await sp.GetRequiredService<IReadCachedProvider<AccountDto>>().GetById(storage.AccountId, cancellationToken);
            var response = await sp.GetRequiredService<IMediator>().Send(new ConfigureRtpScanCommandRequest
            {
                ScanId = message.ScanId,
                Storage = storage,
                Account = account,
                ConfigureRtpScanDto = new ConfigureRtpScanDto
                {
                    Name = message.Name,
                    WorkflowId = message.WorkflowId,
                    ScanPartition = message.ScanPartition,
                    ScanConfigDto = message.ScanConfigDto
                },
                MdssBaseUrl = message.MdssBaseUrl,
                UserInfo = message.UserInfo
            }, cancellationToken);
            return ToRpc(response, new ConfigureRtpScanRpcResponse { ScanId = response.ScanId });
        }, cancellationToken);

    /// <summary>
    /// Uses the same one-at-a-time loop as DeleteScanEventHandler, sending each scan's
    /// DeleteHandling as RtpDeleteHandling, and a failure stops the remaining deletes.
    /// </summary>
    private Task DeleteRtpScanEventHandler(DeleteRtpScanEvent message, CancellationToken cancellationToken) =>
        Consume(message.TenantId, "delete real-time scan", async sp =>
        {
            foreach (var scan in message.Scans)
            {
                await sp.GetRequiredService<IMediator>().Send(new DeleteRtpScanCommandRequest
                {
                    Storage = message.Storage,
                    ScanId = scan.ScanId,
                    RtpDeleteHandling = scan.DeleteHandling,
                    UserInfo = message.UserInfo
                }, cancellationToken);
            }
        }, cancellationToken);

    /// <summary>
    /// The reply's ScheduledScanId comes from the incoming DTO, not the handler's response, so it
    /// is set even when the result is not Success.
    /// </summary>
    private Task<CreateScheduledScanRpcResponse> CreateScheduledScanEventHandler(CreateScheduledScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "create scheduled scan", async sp => ToRpc(await sp.GetRequiredService<IMediator>().Send(
                new CreateScheduledScanCommandRequest { ScheduledScanDto = message.ScheduledScanDto }, cancellationToken),
            new CreateScheduledScanRpcResponse { ScheduledScanId = message.ScheduledScanDto.Id }), cancellationToken);

    private Task<UpdateScheduledScanRpcResponse> UpdateScheduledScanEventHandler(UpdateScheduledScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "update scheduled scan", async sp => ToRpc(await sp.GetRequiredService<IMediator>().Send(
            new UpdateScheduledScanCommandRequest
            {
                ScheduledScanId = message.ScheduledScanId,
                ScheduledScanDto = message.ScheduledScanDto,
                UpdateParameters = message.UpdateParameters
            }, cancellationToken), new UpdateScheduledScanRpcResponse()), cancellationToken);

    /// <summary>
    /// Deletion goes through IDeleteScheduledScanPipeline instead of MediatR, with all ids in a
    /// single request.
    /// </summary>
    private Task<DeleteScheduledScanRpcResponse> DeleteScheduledScanEventHandler(DeleteScheduledScanEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "delete scheduled scans", async sp => ToRpc(await sp.GetRequiredService<IDeleteScheduledScanPipeline>().Handle(
            new DeleteScheduledScanPipelineRequest { ScheduledScanIds = message.ScheduledScanIds }, cancellationToken), new DeleteScheduledScanRpcResponse()), cancellationToken);

    /// <summary>
    /// Filter and QueryToCall are passed through, and only ScheduledScans is copied into the reply.
    /// </summary>
    private Task<GetScheduledScanQueryEventRpcResponse> ScheduledScanDbQueryEventHandler(ScheduledScanDbQueryEvent message, CancellationToken cancellationToken) =>
        Rpc(message.TenantId, "query scheduled scans", async sp =>
        {
            var response = await sp.GetRequiredService<IMediator>().Send(new GetScheduledScanQueryDbCommandRequest
            {
                GetScheduledScanEvent = message.Filter,
                QueryToCall = message.QueryToCall
            }, cancellationToken);
            return ToRpc(response, new GetScheduledScanQueryEventRpcResponse { ScheduledScans = response.ScheduledScans });
        }, cancellationToken);

    /// <summary>
    /// The tenant comes from the message, and the action is the event type's name; for example, a
    /// failing storage update logs "Unable to StorageUpdatedEvent".
    /// </summary>
    private Task Consume<TEvent>(TEvent message, CancellationToken cancellationToken) where TEvent : EventBusInternalMessage =>
        Consume(message.TenantId, typeof(TEvent).Name, sp => sp.GetRequiredService<IEventHandler<TEvent>>().Handle(message, cancellationToken), cancellationToken);

    /// <summary>
    /// No exception from handle escapes this method, so one-way messages never fail back to the
    /// event bus.
    /// </summary>
    private async Task Consume(string tenantId, string action, Func<IServiceProvider, Task> handle, CancellationToken cancellationToken)
    {
        // A token already cancelled throws here, before the scope exists and outside the catch
        // blocks, so that exception does reach the caller.
        cancellationToken.ThrowIfCancellationRequested();
        // The scope lives until the method returns, so everything handle resolves is disposed
        // after it finishes.
        using var scope = serviceScopeFactory.CreateScopeForTenant(tenantId);
        try
        {
            await handle(scope.ServiceProvider);
        }
        catch (OperationCanceledException exception)
        {
            // Cancellation during the handler is logged at Information rather than Error and
            // swallowed.
            Log.Information(exception, "Operation was cancelled");
        }
        catch (Exception exception)
        {
            // Any other failure is logged with the action name, for example "Unable to delete
            // scan", and swallowed.
            Log.Error(exception, "Unable to {Action}", action);
        }
    }

    /// <summary>
    /// TResponse needs a parameterless constructor so that a failure reply can be built without
    /// knowing the concrete reply type.
    /// </summary>
    private async Task<TResponse> Rpc<TResponse>(string tenantId, string action, Func<IServiceProvider, Task<TResponse>> handle, CancellationToken cancellationToken)
        where TResponse : RpcResponse, new()
    {
        // As in Consume, a cancelled token throws before the try and is not turned into a reply.
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = serviceScopeFactory.CreateScopeForTenant(tenantId);
        try
        {
            // Replies the handler builds itself, such as NotFound, pass through unchanged.
            return await handle(scope.ServiceProvider);
        }
        catch (Exception exception)
        {
            // Unlike Consume, cancellation is not singled out: an OperationCanceledException
            // inside the handler is logged as an error and becomes the Failure reply too.
            Log.Error(exception, "Unable to {Action}", action);
            // The reply hides the exception, so callers only see the generic key and message.
            return new TResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// The enum cast keeps the numeric value, so it relies on HandlerResponse.ResultType and
    /// RpcResponse.ResultType having members with matching values.
    /// </summary>
    private static TResponse ToRpc<TResponse>(HandlerResponse response, TResponse rpcResponse) where TResponse : RpcResponse
    {
        rpcResponse.Result = (RpcResponse.ResultType)response.Result;
        rpcResponse.ResponseKey = response.ResponseKey;
        rpcResponse.ResponseMessage = response.ResponseMessage;
        // Parameters are assigned through the reply's indexer, so a key it already holds is
        // replaced with the handler's value.
        foreach (var (key, value) in response.ResponseMessageParams)
        {
            rpcResponse.ResponseMessageParams[key] = value;
        }

        return rpcResponse;
    }
}
