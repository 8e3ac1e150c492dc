/*
 * Bridges ABAC query and command events from the event bus to MediatR requests, then turns the
 * replies back into RPC responses. OnStarted registers the two handlers with the bus. For each
 * message, a handler opens its own DI scope, configures the tenant provider from the event, and
 * switches on the query or command type. Query cases send their request inline. Each command case
 * goes to its own static Dispatch method, which checks the fields that command needs and returns a
 * missing-field response instead of sending when one is absent. Overloaded Map methods copy
 * result, key, message and any payload into the RPC response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.identity.service;
using Serilog;

namespace jalridex.mdss.identity.service
{
    /// <summary>
    /// Holds no per-message state: everything a message needs is resolved from a fresh scope inside
    /// the handler, so overlapping messages do not share mediator or tenant instances created here.
    /// </summary>
    internal sealed class AbacService : IAbacService
    {
        /// <summary>
        /// Used only to open one DI scope per incoming message; the mediator and tenant provider
        /// are always taken from that scope, never from the root provider.
        /// </summary>
        private IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Shared by both handlers' cancellation catches; it has no placeholders, so the exception
        /// is the only structured data in that log entry.
        /// </summary>
        private const string CancelledMessageTemplate = "Operation was cancelled";
        private readonly IEventBusService _eventBusService;

        /// <summary>
        /// Only the event bus is null-checked here; the scope factory is stored as given and is
        /// first used when a message arrives.
        /// </summary>
        public AbacService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }
        /// <summary>
        /// Call once at startup. The query subscription is made before the command subscription, so
        /// if the first subscribe call throws, no command handler gets registered.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            // The token is checked only here and then passed to the two subscribe calls; it is
            // separate from the per-message tokens the bus later hands to the handlers.
            cancellationToken.ThrowIfCancellationRequested();

            // The method group is the callback: the bus invokes it with each query event and its
            // token, and the returned response goes back to the bus.
            await _eventBusService.SubscribeToAbacQueryEvent(HandleAbacQuery, cancellationToken);
            Log.Information("Subscribed to AbacQueryEvent.");

            await _eventBusService.SubscribeToAbacCommandEvent(HandleAbacCommand, cancellationToken);
            Log.Information("Subscribed to AbacCommandEvent.");
        }

        // ---------- query handler ----------

        private async Task<AbacQueryRpcResponse> HandleAbacQuery(AbacQueryRpcEvent message, CancellationToken cancellationToken)
        {
            // This check sits outside the try, so an already-cancelled token makes the handler
            // throw to the bus instead of returning the cancelled response built below.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The using declaration disposes the scope only when the method returns, after the
                // awaited mediator call has finished, so scoped services stay alive through every
                // await.
                using var scope = _serviceScopeFactory.CreateScope();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                // Runs before the switch, so every request sent below goes out after the provider
                // has been configured from this message.
                tenantProvider.ConfigureFromEvent(message);

                // Each case awaits its request and then calls the MapQueryResponse overload that
                // matches the concrete response type the mediator returns.
                switch (message.QueryType)
                {
                    case AbacQueryType.GetRoles:
                        var rolesResponse = await mediator.Send(
                            new GetRolesQueryRequest { IncludePermissions = message.IncludePermissions },
                            cancellationToken);
                        return MapQueryResponse(rolesResponse);

                    case AbacQueryType.GetPermissions:
                        var permissionsResponse = await mediator.Send(
                            new GetPermissionsQueryRequest(),
                            cancellationToken);
                        return MapQueryResponse(permissionsResponse);

                    case AbacQueryType.GetUserPermissions:
                        // Null, empty and whitespace-only ids such as "   " all count as missing,
                        // and the query is answered without sending anything to the mediator.
                        if (string.IsNullOrWhiteSpace(message.UserId))
                        {
                            return MissingFieldQueryResponse(nameof(message.UserId), message.QueryType);
                        }
                        var userPermissionsResponse = await mediator.Send(
                            new GetUserPermissionsQueryRequest { UserId = message.UserId },
                            cancellationToken);
                        return MapQueryResponse(userPermissionsResponse);

                    case AbacQueryType.GetRoleById:
                        // Only presence is checked; any value that is set is forwarded unchanged,
                        // and the same holds for PermissionId in the next case.
                        if (!message.RoleId.HasValue)
                        {
                            return MissingFieldQueryResponse(nameof(message.RoleId), message.QueryType);
                        }
                        var roleResponse = await mediator.Send(
                            new GetRoleByIdQueryRequest { RoleId = message.RoleId.Value },
                            cancellationToken);
                        return MapQueryResponse(roleResponse);

                    case AbacQueryType.GetPermissionById:
                        if (!message.PermissionId.HasValue)
                        {
                            return MissingFieldQueryResponse(nameof(message.PermissionId), message.QueryType);
                        }
                        var permissionResponse = await mediator.Send(
                            new GetPermissionByIdQueryRequest { PermissionId = message.PermissionId.Value },
                            cancellationToken);
                        return MapQueryResponse(permissionResponse);

                    // An enum value with no matching case lands here with no log entry; C#
                    // interpolation prints an undefined enum value as its number, for example
                    // "Unknown query type: 42".
                    default:
                        return new AbacQueryRpcResponse
                        {
                            Result = RpcResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = $"Unknown query type: {message.QueryType}"
                        };
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is logged at Information and answered with Result Error and the
                // cancelled key. This catch must stay ahead of the general one, since C# rejects a
                // catch of a derived exception placed after its base.
                Log.Information(ex, CancelledMessageTemplate);
                return new AbacQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Any other failure inside the try, including a service that cannot be resolved
                // from the scope, becomes InternalServerError. The reply carries only a generic
                // message, and the exception itself goes to the log.
                Log.Error(ex, "Abac query {QueryType} failed", message.QueryType);
                return new AbacQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.InternalServerError,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        // ---------- command handler ----------

        private async Task<AbacCommandRpcResponse> HandleAbacCommand(AbacCommandRpcEvent message, CancellationToken cancellationToken)
        {
            // As in the query handler, a token that is already cancelled throws from here, outside
            // the try, rather than producing the cancelled response.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Same per-message setup as the query path: a new scope, then the mediator and
                // tenant provider from it, with the tenant configured before any dispatch.
                using var scope = _serviceScopeFactory.CreateScope();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                tenantProvider.ConfigureFromEvent(message);

                // Every known command is forwarded to a static Dispatch method that receives this
                // scope's mediator. Those methods hold no state and return their own error
                // response for bad input.
                switch (message.CommandType)
                {
                    case AbacCommandType.CreateRole:
                        return await DispatchCreateRole(message, mediator, cancellationToken);

                    case AbacCommandType.AssignRoleToUser:
                        return await DispatchAssignRoleToUser(message, mediator, cancellationToken);

                    case AbacCommandType.RemoveRoleFromUser:
                        return await DispatchRemoveRoleFromUser(message, mediator, cancellationToken);

                    case AbacCommandType.AssignPermissionToUser:
                        return await DispatchAssignPermissionToUser(message, mediator, cancellationToken);

                    case AbacCommandType.RemovePermissionFromUser:
                        return await DispatchRemovePermissionFromUser(message, mediator, cancellationToken);

                    case AbacCommandType.AddPermissions:
                        return await DispatchAddPermissions(message, mediator, cancellationToken);

                    case AbacCommandType.DeleteRole:
                        return await DispatchDeleteRole(message, mediator, cancellationToken);

                    case AbacCommandType.UpdateRole:
                        return await DispatchUpdateRole(message, mediator, cancellationToken);

                    case AbacCommandType.CreatePermission:
                        return await DispatchCreatePermission(message, mediator, cancellationToken);

                    case AbacCommandType.DeletePermission:
                        return await DispatchDeletePermission(message, mediator, cancellationToken);

                    case AbacCommandType.AssignPermissionToRole:
                        return await DispatchAssignPermissionToRole(message, mediator, cancellationToken);

                    case AbacCommandType.RemovePermissionFromRole:
                        return await DispatchRemovePermissionFromRole(message, mediator, cancellationToken);

                    case AbacCommandType.ReplaceUserRoles:
                        return await DispatchReplaceUserRoles(message, mediator, cancellationToken);

                    // Reached for an unrecognised command value; like the query default, it
                    // returns Error with the value in the message and writes no log entry.
                    default:
                        return new AbacCommandRpcResponse
                        {
                            Result = RpcResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = $"Unknown command type: {message.CommandType}"
                        };
                }
            }
            catch (OperationCanceledException ex)
            {
                // Mirrors the query handler: cancellation yields Result Error with the cancelled
                // key, and everything else yields InternalServerError.
                Log.Information(ex, CancelledMessageTemplate);
                return new AbacCommandRpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Abac command {CommandType} failed", message.CommandType);
                return new AbacCommandRpcResponse
                {
                    Result = RpcResponse.ResultType.InternalServerError,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Requires a non-blank RoleName. A null PermissionIds is sent as an empty list, so the
        /// request never carries null there, while TemplateRoleId is forwarded exactly as received.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchCreateRole(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(message.RoleName))
            {
                return MissingFieldCommandResponse(nameof(message.RoleName), message.CommandType);
            }

            var response = await mediator.Send(new CreateRoleCommandRequest
            {
                RoleName = message.RoleName,
                PermissionIds = message.PermissionIds ?? new List<Guid>(),
                TemplateRoleId = message.TemplateRoleId
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Needs only RoleId; any other fields on the message are ignored for this command.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchDeleteRole(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.RoleId.HasValue)
            {
                return MissingFieldCommandResponse(nameof(message.RoleId), message.CommandType);
            }

            var response = await mediator.Send(new DeleteRoleCommandRequest
            {
                RoleId = message.RoleId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// ExpiresAt is passed through without any check here, whether it is set or not.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchAssignRoleToUser(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            // Both fields are reported together: UserId "   " with RoleId set still gives "Missing
            // required field: UserId/RoleId", so the message does not say which one failed.
            if (string.IsNullOrWhiteSpace(message.UserId) || !message.RoleId.HasValue)
            {
                return MissingFieldCommandResponse($"{nameof(message.UserId)}/{nameof(message.RoleId)}", message.CommandType);
            }

            var response = await mediator.Send(new AssignRoleToUserCommandRequest
            {
                UserId = message.UserId,
                RoleId = message.RoleId.Value,
                ExpiresAt = message.ExpiresAt
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Removal is keyed by the binding id alone, so UserId and RoleId on the message are
        /// ignored for this command.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchRemoveRoleFromUser(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.RoleBindingId.HasValue)
            {
                return MissingFieldCommandResponse(nameof(message.RoleBindingId), message.CommandType);
            }

            var response = await mediator.Send(new RemoveRoleFromUserCommandRequest
            {
                RoleBindingId = message.RoleBindingId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Same shape as role assignment: a non-blank UserId and a PermissionId are required, and
        /// ExpiresAt is forwarded unchecked.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchAssignPermissionToUser(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(message.UserId) || !message.PermissionId.HasValue)
            {
                return MissingFieldCommandResponse($"{nameof(message.UserId)}/{nameof(message.PermissionId)}", message.CommandType);
            }

            var response = await mediator.Send(new AssignPermissionToUserCommandRequest
            {
                UserId = message.UserId,
                PermissionId = message.PermissionId.Value,
                ExpiresAt = message.ExpiresAt
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Removal is keyed by UserPermissionId alone, not by a user and permission pair.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchRemovePermissionFromUser(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.UserPermissionId.HasValue)
            {
                return MissingFieldCommandResponse(nameof(message.UserPermissionId), message.CommandType);
            }

            var response = await mediator.Send(new RemovePermissionFromUserCommandRequest
            {
                UserPermissionId = message.UserPermissionId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        private static async Task<AbacCommandRpcResponse> DispatchAddPermissions(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            // Only null is rejected; an empty list passes this check and is sent to the mediator
            // as is.
            if (message.PermissionDefinitions == null)
            {
                return MissingFieldCommandResponse(nameof(message.PermissionDefinitions), message.CommandType);
            }

            var response = await mediator.Send(new AddPermissionsCommandRequest
            {
                PermissionDefinitions = message.PermissionDefinitions
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// RoleName from the event becomes NewName on the request. A null PermissionIds is replaced
        /// by an empty list, as in role creation.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchUpdateRole(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            // Either a missing RoleId or a blank RoleName rejects the command with the combined
            // field name RoleId/RoleName.
            if (!message.RoleId.HasValue || string.IsNullOrWhiteSpace(message.RoleName))
            {
                return MissingFieldCommandResponse($"{nameof(message.RoleId)}/{nameof(message.RoleName)}", message.CommandType);
            }

            var response = await mediator.Send(new UpdateRoleCommandRequest
            {
                RoleId = message.RoleId.Value,
                NewName = message.RoleName,
                PermissionIds = message.PermissionIds ?? new List<Guid>()
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Reuses the PermissionDefinitions list that AddPermissions takes, but accepts only a list
        /// with exactly one entry.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchCreatePermission(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            // A null list makes the lifted comparison null != 1, which is true, so it is rejected;
            // counts of 0 or 2 are rejected too. Every rejection reports the field as missing.
            if (message.PermissionDefinitions?.Count != 1)
            {
                return MissingFieldCommandResponse(nameof(message.PermissionDefinitions), message.CommandType);
            }

            // Index 0 is present because the check above allows only a count of one; only Action
            // and Resource are copied from the definition.
            var definition = message.PermissionDefinitions[0];
            var response = await mediator.Send(new CreatePermissionCommandRequest
            {
                Action = definition.Action,
                Resource = definition.Resource
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Needs only PermissionId; the presence check is the only validation before sending.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchDeletePermission(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.PermissionId.HasValue)
            {
                return MissingFieldCommandResponse(nameof(message.PermissionId), message.CommandType);
            }

            var response = await mediator.Send(new DeletePermissionCommandRequest
            {
                PermissionId = message.PermissionId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Both ids must be set; if either is absent, the combined name RoleId/PermissionId is
        /// reported.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchAssignPermissionToRole(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.RoleId.HasValue || !message.PermissionId.HasValue)
            {
                return MissingFieldCommandResponse($"{nameof(message.RoleId)}/{nameof(message.PermissionId)}", message.CommandType);
            }

            var response = await mediator.Send(new AssignPermissionToRoleCommandRequest
            {
                RoleId = message.RoleId.Value,
                PermissionId = message.PermissionId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Same validation as assignment, and the two ids are sent on the removal request.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchRemovePermissionFromRole(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            if (!message.RoleId.HasValue || !message.PermissionId.HasValue)
            {
                return MissingFieldCommandResponse($"{nameof(message.RoleId)}/{nameof(message.PermissionId)}", message.CommandType);
            }

            var response = await mediator.Send(new RemovePermissionFromRoleCommandRequest
            {
                RoleId = message.RoleId.Value,
                PermissionId = message.PermissionId.Value
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        /// <summary>
        /// Both the user and the full role id list travel in a single request.
        /// </summary>
        private static async Task<AbacCommandRpcResponse> DispatchReplaceUserRoles(
            AbacCommandRpcEvent message, IMediator mediator, CancellationToken cancellationToken)
        {
            // Only a null RoleIds is rejected; an empty list passes and is forwarded unchanged.
            if (string.IsNullOrWhiteSpace(message.UserId) || message.RoleIds == null)
            {
                return MissingFieldCommandResponse($"{nameof(message.UserId)}/{nameof(message.RoleIds)}", message.CommandType);
            }

            var response = await mediator.Send(new ReplaceUserRolesCommandRequest
            {
                UserId = message.UserId,
                RoleIds = message.RoleIds
            }, cancellationToken);

            return MapCommandResponse(response);
        }

        // ---------- response mapping ----------

        private static AbacQueryRpcResponse MapQueryResponse(GetRolesQueryResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Roles = response.Roles
        };

        /// <summary>
        /// The overload is chosen at compile time from the static type of the mediator response.
        /// The enum cast keeps the underlying number, so the two result enums must match value by
        /// value.
        /// </summary>
        private static AbacQueryRpcResponse MapQueryResponse(GetPermissionsQueryResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Permissions = response.Permissions
        };

        /// <summary>
        /// The handler's Roles becomes UserRoles: ToList builds a new list, and a null Roles stays
        /// null.
        /// </summary>
        private static AbacQueryRpcResponse MapQueryResponse(GetUserPermissionsQueryResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            UserRoles = response.Roles?.ToList(),
            DirectPermissions = response.DirectPermissions
        };

        private static AbacQueryRpcResponse MapQueryResponse(GetRoleByIdQueryResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Role = response.Role
        };

        private static AbacQueryRpcResponse MapQueryResponse(GetPermissionByIdQueryResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Permission = response.Permission
        };

        /// <summary>
        /// Carries status fields only. A command with no more specific overload below uses this
        /// one, provided its response type converts to HandlerResponse.
        /// </summary>
        private static AbacCommandRpcResponse MapCommandResponse(HandlerResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };

        /// <summary>
        /// Besides status, the created role is returned in Role.
        /// </summary>
        private static AbacCommandRpcResponse MapCommandResponse(CreateRoleCommandResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Role = response.Role
        };

        /// <summary>
        /// No payload is returned for a deleted role, only result, key and message.
        /// </summary>
        private static AbacCommandRpcResponse MapCommandResponse(DeleteRoleCommandResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };

        /// <summary>
        /// Returns status only; no list of added permissions is copied into the RPC response.
        /// </summary>
        private static AbacCommandRpcResponse MapCommandResponse(AddPermissionsCommandResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };

        /// <summary>
        /// Returns the created permission alongside the status fields.
        /// </summary>
        private static AbacCommandRpcResponse MapCommandResponse(CreatePermissionCommandResponse response) => new()
        {
            Result = (RpcResponse.ResultType)response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            Permission = response.Permission
        };

        // ---------- input validation ----------

        private static AbacQueryRpcResponse MissingFieldQueryResponse(string fieldName, AbacQueryType queryType)
        {
            // Logged at Error level. The reply uses the generic error key, with the field name,
            // possibly a combined one like UserId/RoleId, appended to the message.
            Log.Error("Abac query {QueryType} is missing required field {FieldName}", queryType, fieldName);
            return new AbacQueryRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Missing required field: " + fieldName
            };
        }

        /// <summary>
        /// Command counterpart of the query helper: it logs the command type and field, then
        /// returns Result Error without anything being sent to the mediator.
        /// </summary>
        private static AbacCommandRpcResponse MissingFieldCommandResponse(string fieldName, AbacCommandType commandType)
        {
            Log.Error("Abac command {CommandType} is missing required field {FieldName}", commandType, fieldName);
            return new AbacCommandRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Missing required field: " + fieldName
            };
        }
    }
}
