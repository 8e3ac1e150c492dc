/*
 * Exposes identity operations over an event bus. On startup it registers one handler per event
 * type. Each handler opens a fresh dependency-injection scope, configures that scope's tenant
 * provider from the incoming message, and sends a request to a MediatR handler or a dedicated
 * pipeline. It then maps the internal result onto the matching RPC response type. The instance
 * keeps no per-message state, so concurrent messages share only the injected scope factory and
 * event bus. Most handlers turn exceptions into an Error response, with cancellations logged at
 * information level instead of as errors.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;
using jalridex.mdss.singlesignon;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace jalridex.mdss.identity.service
{
    /// <summary>
    /// Handler methods are private and reachable only through the delegates that OnStarted hands to
    /// the event bus, so none of them runs before those subscriptions are made.
    /// </summary>
    internal sealed class IdentityService : IIdentityService
    {
        /// <summary>
        /// Each handler creates its own scope from this factory. Scoped services such as the tenant
        /// provider, mediator and pipelines are therefore not shared between two messages.
        /// </summary>
        private IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Read only in OnStarted to register the handlers; the handlers themselves do not use it.
        /// </summary>
        private IEventBusService _eventBusService;
        /// <summary>
        /// Serves as the log text for every cancellation. The SSO and import-users handlers also
        /// send it back as ResponseMessage. The other handlers reply with their own "Operation was
        /// cancelled." text plus a localisation key.
        /// </summary>
        private const string CancelledMessageTemplate = "Operation was cancelled";

        /// <summary>
        /// Only the event bus argument is null-checked; the scope factory is stored exactly as
        /// given.
        /// </summary>
        public IdentityService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

		/// <summary>
		/// Registers all handlers one after another, awaiting each subscription before starting the
		/// next. If any Subscribe call throws, the later subscriptions are not made and the
		/// exception leaves this method. A handler method added to this class does nothing until it
		/// gets its own Subscribe call here.
		/// </summary>
		public async Task OnStarted(CancellationToken cancellationToken = default)
		{
            // A token that is already cancelled stops startup before any subscription exists,
            // leaving the service with no handlers.
            cancellationToken.ThrowIfCancellationRequested();

            // Method groups are passed as delegates; the bus later calls them with the received
            // message and a cancellation token.
            await _eventBusService.SubscribeToGetUsersEvent(GetUsersEventHandler, cancellationToken);
            Log.Information("Subscribed to GetUsersEvent.");

            await _eventBusService.SubscribeToGetUserEvent(GetUserQueryEventHandler, cancellationToken);
            Log.Information("Subscribed to GetUserQueryEvent.");

            await _eventBusService.SubscribeToRegisterUserEvent(RegisterUserEventHandler, cancellationToken);
            Log.Information("Subscribed to RegisterUserEvent.");

            await _eventBusService.SubscribeToCreateUserEvent(CreateUserEventHandler, cancellationToken);
            Log.Information("Subscribed to CreateUserEvent.");

            await _eventBusService.SubscribeToDeleteUserEvent(DeleteUserEventHandler, cancellationToken);
            Log.Information("Subscribed to DeleteUserEvent.");

            await _eventBusService.SubscribeToUpdateUserEvent(UpdateUserEventHandler, cancellationToken);
            Log.Information("Subscribed to UpdateUserEvent.");

            await _eventBusService.SubscribeToGetUserToursEvent(GetUserToursEventHandler, cancellationToken);
            Log.Information("Subscribed to GetUserToursEvent.");

            await _eventBusService.SubscribeToFinalizeUserTourEvent(FinalizeUserTourEventHandler, cancellationToken);
            Log.Information("Subscribed to FinalizeUserTourEvent.");

            await _eventBusService.SubscribeToAddApiKeyEvent(AddApiKeyEventHandler, cancellationToken);
            Log.Information("Subscribed to AddApiKeyEvent.");

            await _eventBusService.SubscribeToDeleteApiKeyEvent(DeleteApiKeyEventHandler, cancellationToken);
            Log.Information("Subscribed to DeleteApiKeyEvent.");

            await _eventBusService.SubscribeToUpdateApiKeyEvent(UpdateApiKeyEventHandler, cancellationToken);
            Log.Information("Subscribed to UpdateApiKeyEvent.");

            await _eventBusService.SubscribeToGetApiKeyEvent(GetSingleApiKeyEventHandler, cancellationToken);
            Log.Information("Subscribed to GetSingleApiKeyEvent.");

            await _eventBusService.SubscribeToGetApiKeysEvent(GetMultipleApiKeysEventHandler, cancellationToken);
            Log.Information("Subscribed to GetMultipleApiKeysEvent.");

            await _eventBusService.SubscribeToUpdatePasswordEvent(UpdatePasswordEvent, cancellationToken);
            Log.Information("Subscribed to SubscribeToUpdatePasswordEvent.");

            // Authentication goes through its own pipeline, like password update, rather than
            // through the mediator.
            await _eventBusService.SubscribeToAuthenticateUserEvent(AuthenticateUserEvent, cancellationToken);
            Log.Information("Subscribed to SubscribeToUpdatePasswordEvent.");

            // The telemetry handler returns a plain Task rather than a response object, unlike the
            // request handlers above it.
            await _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);
            Log.Information("Subscribed to ReconfigureTelemetryEvent.");

            await _eventBusService.SubscribeToUpdateSsoConfigurationEvent(UpdateSsoConfigurationEventHandler, cancellationToken);
            Log.Information("Subscribed to UpdateSsoConfigurationEvent.");

            await _eventBusService.SubscribeToGetSsoConfigurationEvent(GetSsoConfigurationEventHandler, cancellationToken);
            Log.Information("Subscribed to GetSsoConfigurationEvent.");

            await _eventBusService.SubscribeToImportSsoConfigurationEvent(ImportSsoConfigurationEventHandler, cancellationToken);
            Log.Information("Subscribed to ImportSsoConfigurationEvent.");

            // User import is the last registration; once it completes, every handler in this class
            // has been subscribed.
            await _eventBusService.SubscribeToImportUsersEvent(ImportUsersEventHandler, cancellationToken);
            Log.Information("Subscribed to ImportUsersEvent.");
        }

        /// <summary>
        /// Looks up a single user through the mediator and attaches that user's roles. Input and
        /// QueryToCall are passed through unchanged, so the caller decides what kind of lookup
        /// runs. The response also carries the query's IsAnyUserInDb and IsOnlyLocalAdmin flags.
        /// </summary>
        private async Task<GetUserQueryRpcResponse> GetUserQueryEventHandler(GetUserQueryRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // The check sits inside the try, so a token cancelled before work starts yields
                // the cancelled response instead of an exception reaching the bus.
                cancellationToken.ThrowIfCancellationRequested();

                // A using declaration keeps the scope alive until the method returns, which is
                // after every awaited call has finished. Services resolved from it therefore stay
                // valid across the awaits; the braces that follow are only a plain block.
                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                    // The role repository comes from the same scope, so its tenant is the one
                    // configured on the next lines.
                    var abacRepository = scope.ServiceProvider.GetRequiredService<IAbacRepository>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is set from the message before the mediator request is sent, so
                    // all work done inside Send happens after this configuration.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new GetUserQueryRequest() { Input = message.Input, QueryToCall = message.QueryToCall }, cancellationToken);
                    List<Role> rolesList;

                    // Roles are fetched only when the query found a user. With no user, an empty
                    // list is used, so the DTO conversion always receives a non-null list.
                    if (response.User != null)
                    {
                        rolesList = await abacRepository.GetUserRoles(response.User.Id, cancellationToken);
                    } else
                    {
                        rolesList = [];
                    }

                    // The enum cast maps by underlying numeric value. The result type of the query
                    // response and RpcResponse.ResultType must therefore keep the same numbering,
                    // or a Success could arrive as some other value.
                    return new GetUserQueryRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        User = response.User.ToDtoNullable(rolesList),
                        IsAnyUserInDb = response.IsAnyUserInDb,
                        IsOnlyLocalAdmin = response.IsOnlyLocalAdmin
                    };
                }
            }
            catch(OperationCanceledException ex)
            {
                // This catch must stay ahead of the general one, because
                // OperationCanceledException derives from Exception and the compiler rejects the
                // reverse order. It also catches subclasses such as TaskCanceledException.
                Log.Information(ex, CancelledMessageTemplate);

                // Only the result, localisation key and message are set, so User is left unset and
                // both flags keep their default values.
                return new GetUserQueryRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // The exception details go only to the log; the caller receives a generic key and
                // message.
                Log.Error(ex, "Unable to get user");

                return new GetUserQueryRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Returns a page of users from the get-users pipeline. Type, paging, ordering, search and
        /// role filter are copied one-to-one into the pipeline request. IsExport is not sent to the
        /// pipeline; it only selects the shape of the returned DTOs.
        /// </summary>
        private async Task<GetUsersRpcResponse> GetUsersEventHandler(GetUsersRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var getUsersPipeline = scope.ServiceProvider.GetRequiredService<IGetUsersPipeline>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is configured after the pipeline is resolved but before Handle is
                    // called, which is where the query work happens.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await getUsersPipeline.Handle(new GetUsersPipelineRequest() 
                    { 
                        Type = message.Type, 
                        StartIndex = message.StartIndex, 
                        Count = message.Count, 
                        OrderBy = message.OrderBy, 
                        OrderType = message.OrderType,
                        SearchTerm = message.SearchTerm,
                        FilterRole = message.FilterRole
                    }, cancellationToken);


                    // Only an exact true takes the export path; anything else falls through to the
                    // summary DTOs. For example, IsExport true yields ToFullDtos for the entries,
                    // while false yields ToDtos. Result, key, message and TotalCount are the same
                    // in both branches.
                    if (message.IsExport == true)
                    {
						return new GetUsersRpcResponse()
						{
							Result = (RpcResponse.ResultType)response.Result,
							ResponseKey = response.ResponseKey,
							ResponseMessage = response.ResponseMessage,
							UserEntries = response.UserEntries.ToFullDtos(),
							TotalCount = response.TotalCount
						};
					}

					// Normal listing path: the entries are converted with ToDtos and TotalCount is
					// passed through, so paging in the caller can use it alongside StartIndex and
					// Count.
					return new GetUsersRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        UserEntries = response.UserEntries.ToDtos(),
                        TotalCount = response.TotalCount
                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled listing returns no entries and no count, only the Error result with
                // the cancellation key.
                Log.Information(ex, CancelledMessageTemplate);

                return new GetUsersRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Any pipeline or conversion failure ends here with the generic error key;
                // UserEntries is left unset.
                Log.Error(ex, "Unable to get users");

                return new GetUsersRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Runs the register-user pipeline with the parameters carried by the message. The returned
        /// user is forwarded as-is, with no DTO conversion and no role lookup, unlike the
        /// single-user query handler.
        /// </summary>
        private async Task<RegisterUserRpcResponse> RegisterUserEventHandler(RegisterUserEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var registerUserPipeline = scope.ServiceProvider.GetRequiredService<IRegisterUserPipeline>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // Tenant configuration happens before Handle, matching the order used by every
                    // other handler.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await registerUserPipeline.Handle(new RegisterUserPipelineRequest()
                    {
                        RegisterUserParameters = message.RegisterParameters,
                    }, cancellationToken);

                    // RegisteredUser is taken straight from the pipeline response and may be
                    // whatever that response holds, including nothing when registration failed.
                    return new RegisterUserRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        RegisteredUser = response.User,

                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation during registration is reported with the cancellation key, and
                // RegisteredUser stays unset.
                Log.Information(ex, CancelledMessageTemplate);

                return new RegisterUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Registration failures other than cancellation are logged as errors and answered
                // with the generic key.
                Log.Error(ex, "Unable to register user");

                return new RegisterUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Runs the create-user pipeline with the creation parameters and the CurrentUserId from
        /// the message. The created user from the pipeline is passed back without conversion.
        /// </summary>
        private async Task<CreateUserRpcResponse> CreateUserEventHandler(CreateUserEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var createUserPipeline = scope.ServiceProvider.GetRequiredService<ICreateUserPipeline>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The scope's tenant is set from the message so the pipeline call below runs
                    // under it.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await createUserPipeline.Handle(new CreateUserPipelineRequest()
                    {
                        CreateParameters = message.CreateParameters,
                        CurrentUserId = message.CurrentUserId
                    }, cancellationToken);

                    // Result, key and message come from the pipeline, with the result mapped by
                    // numeric enum value as elsewhere.
                    return new CreateUserRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        CreatedUser = response.User,

                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled create returns the cancellation key with CreatedUser unset.
                Log.Information(ex, CancelledMessageTemplate);

                return new CreateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // All other failures, including failures to resolve the pipeline from the scope,
                // end in this generic error.
                Log.Error(ex, "Unable to create user");

                return new CreateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Runs the delete-user pipeline with both the current user id and the id of the user to
        /// remove. The removed user comes back converted with ToDtoNullable, and no roles are
        /// attached.
        /// </summary>
        private async Task<DeleteUserRpcResponse> DeleteUserEventHandler(DeleteUserEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var deleteUserPipeline = scope.ServiceProvider.GetRequiredService<IDeleteUserPipeline>();
                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // Here the tenant provider is resolved right after the pipeline and configured
                    // before Handle, the same order as the other handlers.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await deleteUserPipeline.Handle(new DeleteUserPipelineRequest()
                    {
                        CurrentUserId = message.CurrentUserId,
                        ToDeleteUserId = message.ToDeleteUserId
                    }, cancellationToken);

                    // ToDtoNullable is an extension call, so it runs even when RemovedUser is
                    // null; no role list is passed here.
                    return new DeleteUserRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        RemovedUser = response.RemovedUser.ToDtoNullable(),
                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancelled deletes report the cancellation key and leave RemovedUser unset.
                Log.Information(ex, CancelledMessageTemplate);

                return new DeleteUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Other delete failures are logged with the exception and answered with the
                // generic error key.
                Log.Error(ex, "Unable to delete user");

                return new DeleteUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Runs the update-user pipeline. The message's UpdateType is passed as the request's Type,
        /// alongside the current user id and the update parameters. The updated user is returned
        /// without conversion.
        /// </summary>
        private async Task<UpdateUserRpcResponse> UpdateUserEventHandler(UpdateUserEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var updateUserPipeline = scope.ServiceProvider.GetRequiredService<IUpdateUserPipeline>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // Tenant configuration precedes Handle so the update runs under the message's
                    // tenant.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await updateUserPipeline.Handle(new UpdateUserPipelineRequest()
                    {
                        CurrentUserId = message.CurrentUserId,
                        UpdateParameters = message.UpdateParameters,
                        Type = message.UpdateType
                    }, cancellationToken);

                    // UpdatedUser is passed through directly from the pipeline response.
                    return new UpdateUserRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        UpdatedUser = response.UpdatedUser,
                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled update returns the cancellation key with UpdatedUser unset.
                Log.Information(ex, CancelledMessageTemplate);

                return new UpdateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Non-cancellation failures are logged and mapped to the generic error key.
                Log.Error(ex, "Unable to update user");

                return new UpdateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Two mediator calls in order: first a lookup of the user by id, then the user's tours.
        /// The only way to get NotFound is a lookup that succeeds but finds no user.
        /// </summary>
        private async Task<GetUserToursRpcResponse> GetUserToursEventHandler(GetUserToursRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    tenantProvider.ConfigureFromEvent(message);

                    // The user id from the message is used as the lookup input with GetById, so an
                    // unknown id is detected before any tour query runs.
                    var getUserResponse = await mediator.Send(new GetUserQueryRequest() { Input = message.UserId, QueryToCall = QueryToCall.GetById }, cancellationToken);
                    // The check needs both conditions. For example, a lookup with Result Success
                    // and User null returns NotFound, while a lookup with Result Error does not
                    // stop here and the tour query still runs.
                    if (getUserResponse.Result == HandlerResponse.ResultType.Success && getUserResponse.User == null)
                    {
                        return new GetUserToursRpcResponse()
                        {
                            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.NotFound
                        };
                    }

                    // Tours are queried by the same user id from the message, not by the id of the
                    // user object returned above.
                    var getUserToursResponse = await mediator.Send(new GetUserToursQueryRequest { UserId = message.UserId }, cancellationToken);

                    // The result is set to Success here without reading the tour query's result.
                    // UserTours stays null when the query returned no list, and each tour is
                    // reduced to its type and finalized date.
                    return new GetUserToursRpcResponse()
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
                        UserId = message.UserId,
                        UserTours = getUserToursResponse.UserTours?
                        .Select(t => new UserTourDto
                        {
                            TourType = t.TourType,
                            FinalizedDate = t.FinalizedDate
                        })
                        .ToList(),
                    };
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation in either mediator call lands here and returns the cancellation
                // key with no tours.
                Log.Information(ex, CancelledMessageTemplate);

                return new GetUserToursRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Other failures from either query are logged once and returned as the generic
                // error.
                Log.Error(ex, "Unable to get user tours");

                return new GetUserToursRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Marks a tour as finalized for a user and returns the user's updated tour list. It checks
        /// that the user exists, sends the finalize command, logs the action for that user, then
        /// re-reads the tours. All exceptions go through CreateExceptionResponse.
        /// </summary>
        private async Task<FinalizeUserTourRpcResponse> FinalizeUserTourEventHandler(FinalizeUserTourRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                    // The tour log service is resolved from the same scope, so it shares the
                    // tenant configured below.
                    var userTourLogService = scope.ServiceProvider.GetRequiredService<IUserTourLogService>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    tenantProvider.ConfigureFromEvent(message);

                    // The lookup runs before the command so that an unknown user is rejected
                    // without attempting the finalize.
                    var getUserResponse = await mediator.Send(new GetUserQueryRequest() { Input = message.UserId, QueryToCall = QueryToCall.GetById }, cancellationToken);
                    // NotFound is returned only when the lookup produced a response, that response
                    // is Success and it has no user. A failed lookup continues to the command.
                    if (getUserResponse != null
                        && getUserResponse.Result == HandlerResponse.ResultType.Success
                        && getUserResponse.User == null)
                    {
                        return new FinalizeUserTourRpcResponse()
                        {
                            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.NotFound
                        };
                    }

                    // The finalize command is sent with the user id and tour type taken unchanged
                    // from the message.
                    var response = await mediator.Send(new FinalizeUserTourCommandRequest
                    {
                        UserId = message.UserId,
                        TourType = message.TourType
                    }, cancellationToken);

                    // This covers a failed finalize, and also a successful finalize for a user the
                    // earlier lookup did not return, for example when that lookup itself failed.
                    // The reply carries the finalize response's key and message under an Error
                    // result.
                    if (response.Result != HandlerResponse.ResultType.Success || getUserResponse!.User == null)
                    {
                        return new FinalizeUserTourRpcResponse
                        {
                            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                            ResponseKey = response.ResponseKey,
                            ResponseMessage = response.ResponseMessage
                        };
                    }

                    // Logging happens only after the finalize succeeded and the user object is
                    // known. The log entry takes the id and user name from the lookup result
                    // rather than from the message.
                    await userTourLogService.LogAction(new UserInfo { UserId = getUserResponse.User.Id, UserName = getUserResponse.User.UserName }, message.TourType, cancellationToken);

                    // Tours are re-read after the finalize, so the response includes the tour that
                    // was just finalized.
                    var getUserToursResponse = await mediator.Send(new GetUserToursQueryRequest { UserId = message.UserId }, cancellationToken);

                    // The same reduction to type and finalized date as in the get-tours handler. A
                    // null list from the query stays null.
                    return new FinalizeUserTourRpcResponse()
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
                        UserId = message.UserId,
                        UserTours = getUserToursResponse.UserTours?
                        .Select(t => new UserTourDto
                        {
                            TourType = t.TourType,
                            FinalizedDate = t.FinalizedDate
                        })
                        .ToList(),
                    };
                }
            }
            catch (Exception ex)
            {
                // A single catch serves both cancellation and other errors; the helper sorts them
                // by exception type.
                return CreateExceptionResponse(ex);
            }
        }

        /// <summary>
        /// Builds the error reply for the finalize handler. An `is` test matches
        /// OperationCanceledException and its subclasses, which are logged at information level
        /// with the cancellation key. Every other exception is logged as an error with the generic
        /// key.
        /// </summary>
        private static FinalizeUserTourRpcResponse CreateExceptionResponse(Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                Log.Information(ex, CancelledMessageTemplate);
                return new FinalizeUserTourRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }

            Log.Error(ex, "Unable to finalize user tour");
            return new FinalizeUserTourRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        /// <summary>
        /// Adds an API key by sending the key from the message to the mediator. The added key is
        /// returned as the command produced it.
        /// </summary>
        private async Task<AddApiKeyRpcResponse> AddApiKeyEventHandler(AddApiKeyRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // This handler has no separate cancellation catch. A cancelled token therefore
                // ends in the general catch, is logged as an error and returns the generic error
                // key.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is configured before the command is sent, so the key is stored
                    // under the message's tenant context.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new AddApiKeyCommandRequest { ApiKey = message.ApiKey }, cancellationToken);

                    // AddedApiKey is copied straight from the command response.
                    return new AddApiKeyRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        AddedApiKey = response.AddedApiKey,
                    };
                }
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, is logged under the same message here.
                Log.Error(ex, "Unable to add new API key");

                return new AddApiKeyRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Deletes an API key by id through the mediator. Only the result, key and message are
        /// returned; no key data comes back.
        /// </summary>
        private async Task<DeleteApiKeyRpcResponse> DeleteApiKeyEventHandler(DeleteApiKeyRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // As with the other API-key handlers, a cancellation here is reported as a general
                // error.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is set before the delete command is sent.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new DeleteApiKeyCommandRequest { ApiKeyId = message.ApiKeyId }, cancellationToken);

                    // The response has no payload beyond result, key and message.
                    return new DeleteApiKeyRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage
                    };
                }
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation, produces the generic error response.
                Log.Error(ex, "Unable to delete API key");

                return new DeleteApiKeyRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Updates an API key: the message's ApiKeyId becomes the command's Id, and the new key
        /// data is passed alongside it. The updated key is returned as the command produced it.
        /// </summary>
        private async Task<UpdateApiKeyRpcResponse> UpdateApiKeyEventHandler(UpdateApiKeyRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // No separate cancellation branch exists here; cancellation falls to the general
                // catch.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is configured before the update command runs.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new UpdateApiKeyCommandRequest { Id = message.ApiKeyId, ApiKey = message.ApiKey }, cancellationToken);

                    // UpdatedApiKey is passed through unchanged from the command response.
                    return new UpdateApiKeyRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        UpdatedApiKey = response.UpdatedApiKey,
                    };
                }
            }
            catch (Exception ex)
            {
                // Failures of any kind are logged as errors and answered with the generic key.
                Log.Error(ex, "Unable to update API key");

                return new UpdateApiKeyRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Fetches one API key. The message's Value and QueryType are renamed to the query's Input
        /// and QueryToCall, so the caller chooses the lookup kind.
        /// </summary>
        private async Task<GetApiKeyRpcResponse> GetSingleApiKeyEventHandler(GetApiKeyRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation is not separated here and surfaces as a general error.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();

                    // The tenant is set before the single-key query is sent.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new GetSingleApiKeyQueryRequest { Input = message.Value, QueryToCall = message.QueryType }, cancellationToken);

                    // ApiKey is copied from the query response and carries whatever the query
                    // returned.
                    return new GetApiKeyRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        ApiKey = response.ApiKey
                    };
                }
            }
            catch (Exception ex)
            {
                // All failures, including cancellation, return the generic error key.
                Log.Error(ex, "Unable to get API key");

                return new GetApiKeyRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Fetches several API keys using the same Value/QueryType to Input/QueryToCall renaming as
        /// the single-key handler. The list is returned without conversion.
        /// </summary>
        private async Task<GetApiKeysRpcResponse> GetMultipleApiKeysEventHandler(GetApiKeysRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // As in the other API-key handlers, cancellation is handled by the general catch.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();

                    // The tenant is set before the multi-key query is sent.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await mediator.Send(new GetMultipleApiKeysQueryRequest { Input = message.Value, QueryToCall = message.QueryType }, cancellationToken);

                    // ApiKeys is passed through from the query response as-is.
                    return new GetApiKeysRpcResponse()
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        ApiKeys = response.ApiKeys
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception yields the generic error response with no key list.
                Log.Error(ex, "Unable to get API keys");

                return new GetApiKeysRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Runs the update-password pipeline with the new password, its confirmation and the secure
        /// token from the message. When the pipeline returns a user, that user's roles are loaded
        /// and both are converted into the response DTO.
        /// </summary>
        private async Task<UpdatePasswordRpcResponse> UpdatePasswordEvent(UpdatePasswordRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // Only a general catch exists here, so a cancelled token is reported as a general
                // error.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var pipeline = scope.ServiceProvider.GetRequiredService<IUpdatePasswordPipeline>();
                    // The role repository shares the scope and tenant with the pipeline.
                    var abacRepository = scope.ServiceProvider.GetRequiredService<IAbacRepository>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is configured before Handle, so the password change runs under
                    // it.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await pipeline.Handle(new UpdatePasswordPipelineRequest
                    {
                        NewPassword = message.NewPassword,
                        NewPasswordConfirmation = message.NewPasswordConfirmation,
                        SecureToken = message.SecureToken
                    }, cancellationToken);

                    // Same role handling as the single-user query: look up roles only when a user
                    // came back, otherwise use an empty list.
                    List<Role> rolesList;

                    if (response.User != null)
                    {
                        rolesList = await abacRepository.GetUserRoles(response.User.Id, cancellationToken);
                    }
                    else
                    {
                        rolesList = [];
                    }

                    // The user is converted together with its roles through the extension call.
                    // That call runs even when User is null, with the empty list.
                    return new UpdatePasswordRpcResponse
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        User = response.User.ToDtoNullable(rolesList)
                    };
                }
            }
            catch (Exception ex)
            {
                // All failures of the password update end here with the generic error key.
                Log.Error(ex, "Unable to update password");

                return new UpdatePasswordRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Authenticates with the user name and password from the message through the
        /// authentication pipeline. It copies the token, expiry, identity and role fields from the
        /// pipeline response one-to-one into the RPC response.
        /// </summary>
        private async Task<AuthenticateUserRpcResponse> AuthenticateUserEvent(AuthenticateUserRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // The check is inside the try, so a pre-cancelled token returns the cancellation
                // response.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                {
                    var pipeline = scope.ServiceProvider.GetRequiredService<IAuthenticateUserPipeline>();

                    var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                    // The tenant is set before the pipeline runs, so the credentials are checked
                    // under the message's tenant.
                    tenantProvider.ConfigureFromEvent(message);

                    var response = await pipeline.Handle(new AuthenticateUserPipelineRequest
                    {
                        UserName = message.UserName,
                        Password = message.Password,
                    }, cancellationToken);

                    // ResponseMessageParams falls back to an empty dictionary, so a reply built
                    // here never carries null for it. The error replies below leave it unset.
                    return new AuthenticateUserRpcResponse
                    {
                        Result = (RpcResponse.ResultType)response.Result,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        FullName = response.FullName,
                        Email = response.Email,
                        AccessToken = response.AccessToken,
                        AccessTokenExpiryTime = response.AccessTokenExpiryTime,
                        RefreshToken = response.RefreshToken,
                        RefreshTokenExpiryTime = response.RefreshTokenExpiryTime,
                        Role = response.Role,
                        UserName = response.UserName,
                        UserId = response.UserId,
                        User = response.User,
                        ResponseMessageParams = response.ResponseMessageParams ?? new Dictionary<string, string>()
                    };
                }
            }
            catch(OperationCanceledException ex)
            {
                // Cancellation returns only the result, key and message; no tokens or identity
                // fields are set.
                Log.Information(ex, CancelledMessageTemplate);

                return new AuthenticateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation was cancelled."
                };
            }
            catch (Exception ex)
            {
                // Other authentication failures are logged and answered with the generic key,
                // again with no token fields.
                Log.Error(ex, "Unable to authenticate user");

                return new AuthenticateUserRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
        }

        /// <summary>
        /// Applies a new telemetry configuration from the event. The method is not async and has no
        /// try block. An exception from resolving services or from Reconfigure is thrown directly
        /// to the caller rather than returned as a faulted task or an error response.
        /// </summary>
        private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
        {
            // A cancelled token throws here, before any scope is created.
            cancellationToken.ThrowIfCancellationRequested();

            var scope = _serviceScopeFactory.CreateScope();
            var telemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant is configured from the event before Reconfigure is called, matching the
            // order in the request handlers.
            tenantProvider.ConfigureFromEvent(request);

            // The configuration object is handed over exactly as carried by the event.
            telemetryManager.Reconfigure(request.TelemetryConfig);

            // Nothing is awaited, so a completed task is returned to satisfy the Task-returning
            // signature.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forwards the SSO update request carried in the message to the mediator. It maps the SSO
        /// result type onto the RPC result and returns the full SSO response as SsoConfigResponse.
        /// </summary>
        private async Task<UpdateSsoConfigurationRpcResponse> UpdateSsoConfigurationEventHandler(UpdateSsoConfigurationRpcEvent message, CancellationToken cancellationToken)
        {
            // This check runs before the try. A token already cancelled here throws
            // OperationCanceledException out to the caller instead of producing the cancellation
            // response below.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A using declaration without a block; the scope is disposed when the method
                // returns.
                using var scope = _serviceScopeFactory.CreateScope();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                tenantProvider.ConfigureFromEvent(message);

                // UserId is logged as a structured property, so it is stored as a field rather
                // than only as part of the text.
                Log.Information("Processing SSO configuration update for user {UserId}", message.UserId);

                // The request object is taken from the message and sent as-is; this handler builds
                // no request of its own.
                var response = await mediator.Send(message.UpdateRequest, cancellationToken);

                // Success sets only the result and the SSO response. Error also copies the key and
                // message. Any other result value becomes Error with a message naming that value,
                // for example "Unknown response result type: X", and omits the SSO response.
                return response.Result switch
                {
                    jalridex.mdss.singlesignon.Response.ResultType.Success => new UpdateSsoConfigurationRpcResponse
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
                        SsoConfigResponse = response
                    },
                    jalridex.mdss.singlesignon.Response.ResultType.Error => new UpdateSsoConfigurationRpcResponse
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                        ResponseKey = response.ResponseKey,
                        ResponseMessage = response.ResponseMessage,
                        SsoConfigResponse = response
                    },
                    _ => new UpdateSsoConfigurationRpcResponse
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                        ResponseMessage = $"Unknown response result type: {response.Result}"
                    }
                };
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation raised inside the try returns Error with the constant as its
                // message and no localisation key.
                Log.Information(ex, CancelledMessageTemplate);

                return new UpdateSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = CancelledMessageTemplate
                };
            }
            catch (Exception ex)
            {
                // The user id from the message is included in the error log entry for this update.
                Log.Error(ex, "Error processing SSO configuration update for user {UserId}", message.UserId);
                // The exception's own message text is returned to the caller as ResponseMessage,
                // and no ResponseKey is set.
                return new UpdateSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Reads the SSO configuration through the mediator, always asking for the first stored
        /// configuration. The message itself contributes only tenant information.
        /// </summary>
        private async Task<GetSsoConfigurationRpcResponse> GetSsoConfigurationEventHandler(GetSsoConfigurationRpcEvent message, CancellationToken cancellationToken)
        {
            // As in the update handler, a token cancelled before the try throws to the caller
            // rather than returning a response.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                // The tenant is configured before the query, so "first" is chosen within that
                // tenant's context.
                tenantProvider.ConfigureFromEvent(message);

                var response = await mediator.Send(new GetSsoConfigQueryRequest { QueryToCall = SsoConfigQueryToCall.GetFirst}, cancellationToken);

                // Only a Success from the query maps to Success; every other query result becomes
                // Error. Key, message and SsoConfig are copied in both cases.
                return new GetSsoConfigurationRpcResponse
                {
                    Result = response.Result == GetSsoConfigQueryResponse.ResultType.Success
                        ? jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success
                        : jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                    SsoConfig = response.SsoConfig
                };
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation during the query returns Error with the constant message and no
                // key.
                Log.Information(ex, CancelledMessageTemplate);

                return new GetSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = CancelledMessageTemplate
                };
            }
            catch (Exception ex)
            {
                // The exception text itself becomes the response message, and no key is set.
                Log.Error(ex, "Error processing SSO configuration get request");
                return new GetSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Imports an SSO configuration from the message through a mediator command. It returns
        /// only the command's result, key and message.
        /// </summary>
        private async Task<ImportSsoConfigurationRpcResponse> ImportSsoConfigurationEventHandler(ImportSsoConfigurationRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // This check is inside the try, so a pre-cancelled token produces the cancellation
                // response.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                // The tenant is set before the import command is sent.
                tenantProvider.ConfigureFromEvent(message);

                var response = await mediator.Send(new ImportSsoConfigCommandRequest { SsoConfig = message.SsoConfig }, cancellationToken);

                // The result is mapped by numeric enum value, as in the user handlers; no
                // configuration data is echoed back.
                return new ImportSsoConfigurationRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                };
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation returns Error with the constant as its message and no key.
                Log.Information(ex, CancelledMessageTemplate);

                return new ImportSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = CancelledMessageTemplate
                };
            }
            catch (Exception ex)
            {
                // On other failures, the exception message is passed back as ResponseMessage.
                Log.Error(ex, "Error processing Import SSO configuration request");
                return new ImportSsoConfigurationRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Imports users from the message through the import-users pipeline. It returns the new
        /// local user id and the ids of the users that were imported as valid.
        /// </summary>
        private async Task<ImportUsersRpcResponse> ImportUsersEventHandler(ImportUsersRpcEvent message, CancellationToken cancellationToken)
        {
            try
            {
                // The check is inside the try, so a pre-cancelled token yields the cancellation
                // response.
                cancellationToken.ThrowIfCancellationRequested();

                using var scope = _serviceScopeFactory.CreateScope();

                var pipeline = scope.ServiceProvider.GetRequiredService<IImportUsersPipeline>();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                // The tenant is configured before Handle, so the imported users are processed
                // under it.
                tenantProvider.ConfigureFromEvent(message);

                var response = await pipeline.Handle(new ImportUsersPipelineRequest { Users = message.Users }, cancellationToken);

                // The spread expression copies ValidImportedUserIds into a new collection of the
                // response's type, and a null list from the pipeline stays null. For example, ids
                // [7, 9] arrive as a new two-element collection holding 7 and 9.
                return new ImportUsersRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                    NewLocalUserId = response.NewLocalUserId,
                    ValidImportedUserIds = response.ValidImportedUserIds != null 
                    ? [.. response.ValidImportedUserIds] 
                    : null
                };
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation returns Error with the constant message; no key, local user id or
                // id list is set.
                Log.Information(ex, CancelledMessageTemplate);

                return new ImportUsersRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = CancelledMessageTemplate
                };
            }
            catch (Exception ex)
            {
                // The exception text is returned as ResponseMessage, and no import results are
                // included.
                Log.Error(ex, "Error processing import users request");
                return new ImportUsersRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error,
                    ResponseMessage = ex.Message
                };
            }
        }
    }
}
