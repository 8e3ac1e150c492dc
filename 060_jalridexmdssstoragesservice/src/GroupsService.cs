/*
 * Bridges group events from the event bus to in-process MediatR commands and turns each outcome
 * into an RPC response. OnStarted registers one handler per event type. Each handler follows the
 * same path: open a fresh DI scope, set the event's tenant on that scope's tenant provider, send
 * the matching command through the scope's mediator, and map the handler result to a response.
 * Once inside its try block, a handler does not let failures escape: cancellation becomes an Error
 * response and any other exception becomes an InternalError response, and both are logged. The
 * only shared state is the two injected services, which are only read after construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service
{
    internal sealed class GroupsService : IGroupsService
    {
        /// <summary>
        /// A new scope is created from this factory for each incoming event, so scoped services
        /// such as the tenant provider are not shared between events.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IEventBusService _eventBusService;
        /// <summary>
        /// This serves both as the Serilog message template when a cancellation is logged and as
        /// the ResponseMessage returned to the caller.
        /// </summary>
        private const string CancelledMessageTemplate = "Operation was cancelled";

        public GroupsService(
            IServiceScopeFactory serviceScopeFactory,
            IEventBusService eventBusService)
        {
            // Null dependencies are rejected here, so the handlers can use both fields without
            // further checks.
            _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        /// <summary>
        /// The five handlers are registered one after another, each awaited before the next. If a
        /// subscription throws, the later ones are not registered. Nothing in this class
        /// unsubscribes them.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            // The token is checked only once, before any subscription is attempted; a cancellation
            // that arrives midway is left to the event bus calls.
            cancellationToken.ThrowIfCancellationRequested();
            await _eventBusService.SubscribeToAddGroupEvent(AddGroupEventHandler, cancellationToken);
            await _eventBusService.SubscribeToUpdateGroupEvent(UpdateGroupEventHandler, cancellationToken);
            await _eventBusService.SubscribeToDeleteGroupEvent(DeleteGroupEventHandler, cancellationToken);
            await _eventBusService.SubscribeToImportGroupEvent(ImportGroupEventHandler, cancellationToken);
            await _eventBusService.SubscribeToGroupDbQueryEvent(GroupDbQueryEventHandler, cancellationToken);
        }

        /// <summary>
        /// Handles an add request. The event's UserInfo and GroupInformation become an
        /// AddGroupCommandRequest, and on success the created Group is returned with Result
        /// Success.
        /// </summary>
        private async Task<AddGroupRpcResponse> AddGroupEventHandler(AddGroupEvent addGroupRpcEvent, CancellationToken cancellationToken)
        {
            // This check sits outside the try, so a token already cancelled on entry throws to the
            // event bus instead of becoming an Error response.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The scope and every scoped service resolved from it are disposed when the method
                // returns, which is after the mediator call has been awaited.
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                // The tenant is set before Send, so anything in this same scope that reads it
                // during the command sees this event's tenant.
                tenantProvider.SetTenantId(addGroupRpcEvent.TenantId);

                var result = await mediator.Send(
                    new AddGroupCommandRequest
                    {
                        UserInfo = addGroupRpcEvent.UserInfo,
                        GroupInformation = addGroupRpcEvent.GroupInformation
                    }, cancellationToken);

                // The handler's result type is converted to the RPC result type by numeric value,
                // so the two enums must keep matching members. For example, a handler failure code
                // passes through unchanged, together with its key and message.
                if (result.Result != HandlerResponse.ResultType.Success)
                {
                    return new AddGroupRpcResponse
                    {
                        Result = (RpcResponse.ResultType)result.Result,
                        ResponseKey = result.ResponseKey,
                        ResponseMessage = result.ResponseMessage
                    };
                }

                return new AddGroupRpcResponse
                {
                    Group = result.Group,
                    Result = RpcResponse.ResultType.Success
                };
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, CancelledMessageTemplate);
                // Cancellation raised during the command is reported as an Error result, not
                // InternalError, and is logged only at Information level.
                return CreateErrorRpcResponse<AddGroupRpcResponse>("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", CancelledMessageTemplate);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its details, while the caller receives only a
                // generic key and message. This catch must stay after the cancellation catch,
                // because OperationCanceledException is also an Exception.
                Log.Error(ex, "Unable to handle AddGroupEvent");
                return CreateInternalErrorRpcResponse<AddGroupRpcResponse>("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Follows the same pipeline as the add handler and also forwards the GroupId of the group
        /// to change. On success the response carries UpdatedGroup.
        /// </summary>
        private async Task<UpdateGroupRpcResponse> UpdateGroupEventHandler(UpdateGroupEvent updateGroupRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                tenantProvider.SetTenantId(updateGroupRpcEvent.TenantId);

                var result = await mediator.Send(
                    new UpdateGroupCommandRequest
                    {
                        GroupId = updateGroupRpcEvent.GroupId,
                        UserInfo = updateGroupRpcEvent.UserInfo,
                        GroupInformation = updateGroupRpcEvent.GroupInformation
                    }, cancellationToken);

                if (result.Result != HandlerResponse.ResultType.Success)
                {
                    return new UpdateGroupRpcResponse
                    {
                        Result = (RpcResponse.ResultType)result.Result,
                        ResponseKey = result.ResponseKey,
                        ResponseMessage = result.ResponseMessage
                    };
                }

                return new UpdateGroupRpcResponse
                {
                    UpdatedGroup = result.UpdatedGroup,
                    Result = RpcResponse.ResultType.Success
                };
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, CancelledMessageTemplate);
                return CreateErrorRpcResponse<UpdateGroupRpcResponse>("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", CancelledMessageTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to handle UpdateGroupEvent");
                return CreateInternalErrorRpcResponse<UpdateGroupRpcResponse>("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Follows the same pipeline but sends only GroupId and UserInfo. A successful delete
        /// returns no payload, just Result Success.
        /// </summary>
        private async Task<DeleteGroupRpcResponse> DeleteGroupEventHandler(DeleteGroupEvent deleteGroupRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                tenantProvider.SetTenantId(deleteGroupRpcEvent.TenantId);

                var result = await mediator.Send(
                    new DeleteGroupCommandRequest
                    {
                        GroupId = deleteGroupRpcEvent.GroupId,
                        UserInfo = deleteGroupRpcEvent.UserInfo
                    }, cancellationToken);

                if (result.Result != HandlerResponse.ResultType.Success)
                {
                    return new DeleteGroupRpcResponse
                    {
                        Result = (RpcResponse.ResultType)result.Result,
                        ResponseKey = result.ResponseKey,
                        ResponseMessage = result.ResponseMessage,
                        ResponseMessageParams = result.ResponseMessageParams
                    };
                }

                return new DeleteGroupRpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                };
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, CancelledMessageTemplate);
                return CreateErrorRpcResponse<DeleteGroupRpcResponse>("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", CancelledMessageTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to handle DeleteGroupEvent");
                return CreateInternalErrorRpcResponse<DeleteGroupRpcResponse>("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Follows the same pipeline and passes the whole Group from the event to the import
        /// command.
        /// </summary>
        private async Task<ImportGroupRpcResponse> ImportGroupEventHandler(ImportGroupEvent importGroupEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                tenantProvider.SetTenantId(importGroupEvent.TenantId);

                var result = await mediator.Send(
                    new ImportGroupCommandRequest
                    {
                        Group = importGroupEvent.Group,
                        UserInfo = importGroupEvent.UserInfo
                    }, cancellationToken);

                if (result.Result != HandlerResponse.ResultType.Success)
                {
                    return new ImportGroupRpcResponse
                    {
                        Result = (RpcResponse.ResultType)result.Result,
                        ResponseKey = result.ResponseKey,
                        ResponseMessage = result.ResponseMessage
                    };
                }

                // Success carries no group back; the caller only learns that the import went
                // through.
                return new ImportGroupRpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                };
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, CancelledMessageTemplate);
                return CreateErrorRpcResponse<ImportGroupRpcResponse>("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", CancelledMessageTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to handle ImportGroupEvent");
                return CreateInternalErrorRpcResponse<ImportGroupRpcResponse>("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Follows the same pipeline for database queries. The event's Content and DbQueryType are
        /// forwarded unchanged, and no UserInfo is sent.
        /// </summary>
        private async Task<GroupDbQueryRpcResponse> GroupDbQueryEventHandler(GroupDbQueryEvent groupDbQueryEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                tenantProvider.SetTenantId(groupDbQueryEvent.TenantId);

                var result = await mediator.Send(
                    new GroupDbQueryCommandRequest
                    {
                        Content = groupDbQueryEvent.Content,
                        DbQueryType = groupDbQueryEvent.DbQueryType
                    }, cancellationToken);

                if (result.Result != HandlerResponse.ResultType.Success)
                {
                    return new GroupDbQueryRpcResponse
                    {
                        Result = (RpcResponse.ResultType)result.Result,
                        ResponseKey = result.ResponseKey,
                        ResponseMessage = result.ResponseMessage
                    };
                }

                // Content and ListContent are both copied from the handler result as they are,
                // whether or not the handler filled them.
                return new GroupDbQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    Content = result.Content,
                    ListContent = result.ListContent
                };
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, CancelledMessageTemplate);
                return CreateErrorRpcResponse<GroupDbQueryRpcResponse>("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", CancelledMessageTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to handle GroupDbQueryEvent");
                return CreateInternalErrorRpcResponse<GroupDbQueryRpcResponse>("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Builds a response of any RpcResponse type with Result Error and the given key and
        /// message. It is used for cancellation, as opposed to the InternalError variant below.
        /// </summary>
        private static T CreateErrorRpcResponse<T>(string errorKey, string errorMessage) where T : RpcResponse, new() => new T
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = errorKey,
            ResponseMessage = errorMessage
        };

        /// <summary>
        /// Works like CreateErrorRpcResponse but sets Result to InternalError. It is used for
        /// unexpected exceptions, so callers can tell them apart from cancellation.
        /// </summary>
        private static T CreateInternalErrorRpcResponse<T>(string internalErrorKey, string internalErrorMessage) where T : RpcResponse, new() => new T
        {
            Result = RpcResponse.ResultType.InternalError,
            ResponseKey = internalErrorKey,
            ResponseMessage = internalErrorMessage
        };
    }
}
