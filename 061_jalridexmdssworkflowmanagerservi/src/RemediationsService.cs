/*
 * Answers four remediation RPC events (add, update, delete and get) after Start registers a
 * handler for each on the event bus. Every handler creates a service scope for the event's tenant
 * and resolves MediatR from it. It sends the matching command or query, then maps the
 * HandlerResponse onto the event's RPC response type. A non-success handler result becomes
 * RpcResponse Error. The fields copied through differ per operation, so each mapping must be
 * checked on its own when changed.
 */
using jalridex.mdcs.common;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class RemediationsService : IRemediationsService
{
    /// <summary>
    /// Holding a scope factory rather than a mediator lets each event resolve its mediator and
    /// handlers inside its own tenant scope.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    public RemediationsService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService;
    }

    public async Task Start(CancellationToken cancellationToken)
    {
        // No remediation event is handled until Start has run. The four subscriptions are awaited
        // one after another, so a failure in an earlier subscription leaves the later ones
        // unregistered.
        await _eventBusService.SubscribeToAddRemediationEvent(AddRemediationEventHandler, cancellationToken);
        await _eventBusService.SubscribeToUpdateRemediationEvent(UpdateRemediationEventHandler, cancellationToken);
        await _eventBusService.SubscribeToDeleteRemediationEvent(DeleteRemediationEventHandler, cancellationToken);
        await _eventBusService.SubscribeToGetRemediationsEvent(GetRemediationsEventHandler, cancellationToken);
        return;
    }

    private async Task<GetRemediationsResponse> GetRemediationsEventHandler(GetRemediationsEvent getRemediationsEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The scope lives until the method returns, after the response is built, so scoped
        // services stay usable for the whole Send.
        using var scope = _serviceScopeFactory.CreateScopeForTenant(getRemediationsEvent.TenantId);
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        var response = await mediator.Send(new GetRemediationsQueryRequest()
        {
            Ids = getRemediationsEvent.Ids,
            QueryType = getRemediationsEvent.QueryType,
            WorkflowId = getRemediationsEvent.WorkflowId,
        }, cancellationToken);

        if (response.Result != HandlerResponse.ResultType.Success)
        {
            // The error path returns an empty Entries array rather than leaving Entries unset, so
            // consumers always get a collection.
            return new GetRemediationsResponse()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                Entries = Array.Empty<RemediationDto>()
            };
        }

        return new GetRemediationsResponse()
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Entries = response.RemediationDtos,
        };
    }


    /// <summary>
    /// On success only Result is set. ResponseKey and ResponseMessage are passed on only when the
    /// command fails.
    /// </summary>
    private async Task<DeleteRemediationResponse> DeleteRemediationEventHandler(DeleteRemediationEvent deleteRemediationEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(deleteRemediationEvent.TenantId);
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        var response = await mediator.Send(new DeleteRemediationCommandRequest()
        {
            RemediationId = deleteRemediationEvent.RemediationId,
            UserInfo = deleteRemediationEvent.UserInfo,
        }, cancellationToken);

        if (response.Result != HandlerResponse.ResultType.Success)
        {
            return new DeleteRemediationResponse()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage
            };
        }

        return new DeleteRemediationResponse()
        {
            Result = RpcResponse.ResultType.Success,
        };
    }

    /// <summary>
    /// Unlike add and delete, update copies ResponseMessageParams on both success and error, so
    /// message parameters reach the caller in either case.
    /// </summary>
    private async Task<UpdateRemediationResponse> UpdateRemediationEventHandler(UpdateRemediationEvent updateRemediationEvent , CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(updateRemediationEvent.TenantId);
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        var response = await mediator.Send(new UpdateRemediationCommandRequest()
        {
            Id = updateRemediationEvent.RemediationId,
            UpdateRemediationDto = updateRemediationEvent.UpdateRemediationDto,
            UserInfo = updateRemediationEvent.UserInfo
        }, cancellationToken);

        if (response.Result == HandlerResponse.ResultType.Success)
        {
            return new UpdateRemediationResponse()
            {
                Result = RpcResponse.ResultType.Success,
                ResponseMessageParams = response.ResponseMessageParams,
            };
        }

        return new UpdateRemediationResponse()
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            ResponseMessageParams = response.ResponseMessageParams,
        };
    }

    /// <summary>
    /// Like delete, success carries only Result, and the error path passes on ResponseKey and
    /// ResponseMessage without ResponseMessageParams.
    /// </summary>
    private async Task<AddRemediationResponse> AddRemediationEventHandler(AddRemediationEvent addRemediationEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(addRemediationEvent.TenantId);
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        var response = await mediator.Send(new AddRemediationCommandRequest()
        {
            AddRemediationDto = addRemediationEvent.AddRemediationDto,
            UserInfo = addRemediationEvent.UserInfo
        }, cancellationToken);

        if (response.Result == HandlerResponse.ResultType.Success)
        {
            return new AddRemediationResponse()
            {
                Result = RpcResponse.ResultType.Success,
            };
        }

        return new AddRemediationResponse()
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };
    }
}
