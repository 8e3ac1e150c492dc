/*
 * Serves scan instance requests that arrive over the event bus, for adding, updating, deleting,
 * reading one or many, importing and testing. OnStarted registers one private handler per request
 * type. Each handler opens its own DI scope, sets the message's tenant on the scoped
 * ITenantProvider, runs the work through a pipeline or the mediator, and maps the handler result
 * onto an RPC response. Add, update and delete also publish a ScanInstanceUpdatedEvent once their
 * command succeeds. An exception inside a handler's try block is logged through the generated log
 * methods and returned to the caller as a failure response rather than rethrown.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.optel;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.scanning.service
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal sealed partial class ScanInstanceService : IScanInstanceService
    {
        /// <summary>
        /// The LoggerMessage source generator writes the bodies of the partial log methods below
        /// against this ILogger field. Unlike the other two dependencies, the constructor stores it
        /// without a null check.
        /// </summary>
        private ILogger<ScanInstanceService> _logger;
        /// <summary>
        /// Used in two ways: OnStarted subscribes the handlers to it, and the add, update and
        /// delete handlers publish ScanInstanceUpdatedEvent through it.
        /// </summary>
        private readonly IEventBusService _eventBusService;
        /// <summary>
        /// Every handler creates a fresh scope from this factory, so the scoped pipelines, mediator
        /// and tenant provider exist for one message only and are disposed when that handler
        /// returns.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Each handler's catch block calls one of these generated methods, passing the caught
        /// exception so it is written with the error entry.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to add scan instance")]
        private partial void LogUnableToAddScanInstance(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to update scan instance")]
        private partial void LogUnableToUpdateScanInstance(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to delete scan instance")]
        private partial void LogUnableToDeleteScanInstance(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to get scan instance")]
        private partial void LogUnableToGetScanInstance(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to get scan instances")]
        private partial void LogUnableToGetScanInstances(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to import scan instance")]
        private partial void LogUnableToImportScanInstance(Exception ex);

        /// <summary>
        /// Logged at Information rather than Error, which keeps a canceled test apart from the
        /// failures that LogUnableToTestScanInstance records.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Information, Message = "Testing scan instance canceled")]
        private partial void LogTestScanInstanceCanceled(Exception ex);

        [LoggerMessage(Level = LogLevel.Error, Message = "Unable to test scan instance")]
        private partial void LogUnableToTestScanInstance(Exception ex);

        /// <summary>
        /// A null event bus or scope factory throws ArgumentNullException here, so the handlers
        /// never have to check those fields.
        /// </summary>
        public ScanInstanceService(IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory, ILogger<ScanInstanceService> logger)
        {
            _logger = logger;
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        }

        /// <summary>
        /// Subscriptions run one after another, and each call is awaited. If one throws, the later
        /// handlers are never registered. Requests of a given type are handled only after its
        /// subscription has completed.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken)
        {
            await _eventBusService.SubscribeToAddScanInstanceEvent(AddScanInstanceEventHandler, cancellationToken);
            await _eventBusService.SubscribeToUpdateScanInstanceEvent(UpdateScanInstanceEventHandler, cancellationToken);
            await _eventBusService.SubscribeToDeleteScanInstanceEvent(DeleteScanInstanceEventHandler, cancellationToken);
            await _eventBusService.SubscribeToGetSingleScanInstanceEvent(GetSingleScanInstanceEventHandler, cancellationToken);
            await _eventBusService.SubscribeToGetMultipleScanInstancesEvent(GetMultipleScanInstancesEventHandler, cancellationToken);
            await _eventBusService.SubscribeToImportScanInstanceEvent(ImportScanInstanceEventHandler, cancellationToken);
            await _eventBusService.SubscribeToTestScanInstanceEvent(TestScanInstanceEventHandler, cancellationToken);
        }

        /// <summary>
        /// Runs the add command pipeline, then announces the new instance, using the id that the
        /// command response supplies.
        /// </summary>
        private async Task<AddScanInstanceRpcResponse> AddScanInstanceEventHandler(AddScanInstanceEvent message, CancellationToken cancellationToken)
        {
            // This check sits outside the try block, so an already-canceled token throws to the
            // event bus instead of becoming a failure response.
            cancellationToken.ThrowIfCancellationRequested();
            // The using declaration keeps the scope alive until the method returns, which covers
            // both the pipeline call and the publish.
            using var scope = _serviceScopeFactory.CreateScope();
            var addScanInstanceCommandPipeline =
                scope.ServiceProvider.GetRequiredService<IAddScanInstanceCommandPipeline>();
            var tenantProvider =
                scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant must be set before the pipeline runs, so the scoped services resolved
            // from this scope work against the message's tenant.
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                var commandResponse = await addScanInstanceCommandPipeline.Handle(new AddScanInstanceCommandRequest
                {
                    ScanInstance = message.ScanInstance,
                    UserInfo = message.UserInfo
                }, cancellationToken);

                // The event takes its pool, type and URL from the incoming message, and its id
                // from the pipeline, because the message does not yet know the new instance's id.
                if (commandResponse.Result == HandlerResponse.ResultType.Success) // only publish when successful
                {
                    await _eventBusService.PublishScanInstanceUpdatedEvent(new ScanInstanceUpdatedEvent
                    {
                        ScanPoolId = message.ScanInstance.ScanPoolId,
                        ScanInstanceId = commandResponse.ScanInstanceId,
                        ScanInstanceType = message.ScanInstance.ScanInstanceType,
                        Url = message.ScanInstance.Url,
                        TenantId = message.TenantId,
                    }, cancellationToken);
                }

                // The enum cast converts by underlying numeric value, so
                // HandlerResponse.ResultType and RpcResponse.ResultType must keep matching numbers
                // for results to carry over.
                return new AddScanInstanceRpcResponse
                {
                    ScanInstanceId = commandResponse.ScanInstanceId,
                    Result = (RpcResponse.ResultType)commandResponse.Result,
                    ResponseKey = commandResponse.ResponseKey,
                    ResponseMessage = commandResponse.ResponseMessage,
                    ResponseMessageParams = commandResponse.ResponseMessageParams,
                };
            }
            catch (Exception ex)
            {
                LogUnableToAddScanInstance(ex);
                // This branch also handles a publish that throws after a successful add. The
                // caller then gets Failure with no ScanInstanceId, even though the pipeline
                // reported success.
                return new AddScanInstanceRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Reads the stored instance first, then runs the update pipeline. Any published event is
        /// built from that earlier read, not from message.ScanInstance.
        /// </summary>
        private async Task<UpdateScanInstanceRpcResponse> UpdateScanInstanceEventHandler(UpdateScanInstanceEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var updateScanInstancePipeline =
                scope.ServiceProvider.GetRequiredService<IUpdateScanInstancePipeline>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                // If no instance matches the id, ScanInstance is null here. The null-conditional
                // check further down then skips the publish, while the update still runs.
                var scanInstanceResponse = await mediator.Send(new GetSingleScanInstanceQueryRequest
                {
                    SingleScanInstanceFilter = new SingleScanInstanceFilter
                    {
                        ScanInstanceId = message.ScanInstanceId
                    }
                }, cancellationToken);

                // The update runs whether or not the lookup found a record. Its own result decides
                // the response.
                var commandResponse = await updateScanInstancePipeline.Handle(new UpdateScanInstanceCommandRequest
                {
                    Id = message.ScanInstanceId,
                    ScanInstance = message.ScanInstance,
                    UserInfo = message.UserInfo
                }, cancellationToken);

                // Two things are needed to publish: a successful update, and a pool id on the
                // record read before the update. An instance whose stored ScanPoolId is null is
                // updated silently.
                if (commandResponse.Result == HandlerResponse.ResultType.Success && scanInstanceResponse.ScanInstance?.ScanPoolId != null) // only publish when successful
                {
                    await _eventBusService.PublishScanInstanceUpdatedEvent(new ScanInstanceUpdatedEvent
                    {
                        ScanPoolId = scanInstanceResponse.ScanInstance.ScanPoolId,
                        ScanInstanceId = message.ScanInstanceId,
                        ScanInstanceType = scanInstanceResponse.ScanInstance.ScanInstanceType,
                        Url = scanInstanceResponse.ScanInstance.Url,
                        TenantId = message.TenantId,
                    }, cancellationToken);
                }

                // No id is returned, because the caller already supplied ScanInstanceId.
                return new UpdateScanInstanceRpcResponse
                {
                    Result = (RpcResponse.ResultType)commandResponse.Result,
                    ResponseKey = commandResponse.ResponseKey,
                    ResponseMessage = commandResponse.ResponseMessage,
                    ResponseMessageParams = commandResponse.ResponseMessageParams,
                };
            }
            catch (Exception ex)
            {
                LogUnableToUpdateScanInstance(ex);
                return new UpdateScanInstanceRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Reads the instance before deleting it, so that the published event can still carry the
        /// pool id, type and URL of the removed instance.
        /// </summary>
        private async Task<DeleteScanInstanceRpcResponse> DeleteScanInstanceEventHandler(DeleteScanInstanceEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                var scanInstanceResponse = await mediator.Send(new GetSingleScanInstanceQueryRequest
                {
                    SingleScanInstanceFilter = new SingleScanInstanceFilter
                    {
                        ScanInstanceId = message.ScanInstanceId
                    }
                }, cancellationToken);

                // Unlike add and update, the delete command goes through the mediator rather than
                // a dedicated pipeline.
                var commandResponse = await mediator.Send(new DeleteScanInstanceCommandRequest
                {
                    ScanInstanceId = message.ScanInstanceId,
                    UserInfo = message.UserInfo,
                }, cancellationToken);

                // As with update, no event is sent when the prior read found no instance or found
                // one with no pool id.
                if (commandResponse.Result == HandlerResponse.ResultType.Success && scanInstanceResponse.ScanInstance?.ScanPoolId != null) // only publish when successful
                {
                    await _eventBusService.PublishScanInstanceUpdatedEvent(new ScanInstanceUpdatedEvent
                    {
                        ScanPoolId = scanInstanceResponse.ScanInstance.ScanPoolId,
                        ScanInstanceId = message.ScanInstanceId,
                        ScanInstanceType = scanInstanceResponse.ScanInstance.ScanInstanceType,
                        Url = scanInstanceResponse.ScanInstance.Url,
                        TenantId = message.TenantId,
                    }, cancellationToken);
                }

                // Unlike the add and update responses, this one copies no ResponseMessageParams.
                return new DeleteScanInstanceRpcResponse
                {
                    Result = (RpcResponse.ResultType)commandResponse.Result,
                    ResponseKey = commandResponse.ResponseKey,
                    ResponseMessage = commandResponse.ResponseMessage,
                };
            }
            catch (Exception ex)
            {
                LogUnableToDeleteScanInstance(ex);
                return new DeleteScanInstanceRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Passes the caller's filter to the query unchanged. Results and keys are copied back,
        /// with the result type mapped by the same numeric enum cast.
        /// </summary>
        private async Task<GetSingleScanInstanceRpcResponse> GetSingleScanInstanceEventHandler(GetSingleScanInstanceEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                // Whatever the filter does not match comes back through the query's own Result and
                // ScanInstance. Only exceptions reach the catch below.
                var response = await mediator.Send(new GetSingleScanInstanceQueryRequest
                {
                    SingleScanInstanceFilter = message.SingleScanInstanceFilter
                }, cancellationToken);

                return new GetSingleScanInstanceRpcResponse
                {
                    ScanInstance = response.ScanInstance,
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                };
            }
            catch (Exception ex)
            {
                LogUnableToGetScanInstance(ex);
                return new GetSingleScanInstanceRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Same shape as the single read, but takes a multi-instance filter and returns the
        /// ScanInstances collection from the query response.
        /// </summary>
        private async Task<GetMultipleScanInstancesRpcResponse> GetMultipleScanInstancesEventHandler(GetMultipleScanInstancesEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                var response = await mediator.Send(new GetMultipleScanInstancesQueryRequest
                {
                    MultipleScanInstancesFilter = message.MultipleScanInstancesFilter
                }, cancellationToken);

                return new GetMultipleScanInstancesRpcResponse
                {
                    ScanInstances = response.ScanInstances,
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                };
            }
            catch (Exception ex)
            {
                LogUnableToGetScanInstances(ex);
                return new GetMultipleScanInstancesRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Sends the import command through the mediator and returns its result. Unlike add, it
        /// publishes no ScanInstanceUpdatedEvent, even on success.
        /// </summary>
        private async Task<ImportScanInstanceRpcResponse> ImportScanInstanceEventHandler(ImportScanInstanceEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            try
            {
                var response = await mediator.Send(new ImportScanInstanceCommandRequest
                {
                    ScanInstance = message.ScanInstance,
                    UserInfo = message.UserInfo,
                }, cancellationToken);

                return new ImportScanInstanceRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                };
            }
            catch (Exception ex)
            {
                // Import failures return the same generic error key and message as the other
                // handlers.
                LogUnableToImportScanInstance(ex);
                return new ImportScanInstanceRpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred",
                };
            }
        }

        /// <summary>
        /// Runs the test pipeline inside a trace span and turns its outcome into a plain
        /// RpcResponse. A throttled failure becomes a cloud-specific or core-specific message, and
        /// other failures get the exception text added to their message.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S2139:Either log this exception and handle it, or rethrow it with some contextual information",
            Justification = "We do not need to log exception here")]
        private async Task<RpcResponse> TestScanInstanceEventHandler(TestScanInstanceEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            // The test pipeline is resolved through the generic IPipeline interface, typed by its
            // request and response, rather than a named pipeline interface.
            var pipeline = scope.ServiceProvider.GetRequiredService<IPipeline<TestScanInstanceCommandPipelineRequest, TestScanInstanceCommandPipelineResponse>>();
            var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            // The span starts after the tenant is set and is disposed when the method returns, so
            // it covers the pipeline call and the response mapping.
            using var activity = traceService.StartActiveSpan("TestScanInstanceEventHandler", ActivityKind.Server);

            try
            {
                // The whole incoming event goes into the pipeline request, including
                // IsCloudInstance, which is read again below.
                var response = await pipeline.Handle(new TestScanInstanceCommandPipelineRequest
                {
                    TestScanInstanceEvent = message
                }, cancellationToken);

                // A success carries no ResponseKey or ResponseMessage. Callers see only the result
                // value.
                if (response.Result == HandlerResponse.ResultType.Success)
                {
                    return new RpcResponse
                    {
                        Result = RpcResponse.ResultType.Success
                    };
                }

                // A throttle failure is reported under a new key chosen by
                // message.IsCloudInstance. The pipeline's own message and any exception are
                // dropped.
                if (response.Result == HandlerResponse.ResultType.Failure && response.ResponseKey == "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED")
                {
                    if (message.IsCloudInstance)
                    {
                        return new RpcResponse()
                        {
                            Result = RpcResponse.ResultType.Failure,
                            ResponseKey = "REST_API_MSG_MD_CLOUD_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS",
                            ResponseMessage = "MD Cloud Scan Instance rate limit reached for current API Key"
                        };
                    }
                    else
                    {
                        return new RpcResponse()
                        {
                            Result = RpcResponse.ResultType.Failure,
                            ResponseKey = "REST_API_MSG_MD_CORE_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS",
                            ResponseMessage = "MD Core Scan Instance is currently unavailable due to an excessive number of requests"
                        };
                    }
                }

                // Any other result that is not Success arrives here and is reported as Failure. If
                // the pipeline supplied an exception message, it is appended after " Error: " with
                // its line breaks removed. For example, "Test failed" with an exception message of
                // "Timeout\r\nretry" becomes "Test failed Error: Timeoutretry".
                return new RpcResponse()
                {
                    Result = RpcResponse.ResultType.Failure,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = string.IsNullOrEmpty(response.Exception?.Message) ? response.ResponseMessage :
                        response.ResponseMessage + " Error: " + response.Exception?.Message.ReplaceLineEndings(""),
                };
            }
            catch (OperationCanceledException ex)
            {
                // This catches cancellation raised inside the pipeline, but not the check at the
                // top of the method, which lies outside the try block. The response has no key or
                // message.
                LogTestScanInstanceCanceled(ex);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                };
            }
            catch (Exception ex)
            {
                // Unlike the other handlers' catch blocks, this failure response has no
                // ResponseKey or ResponseMessage. Callers get only the Failure result.
                LogUnableToTestScanInstance(ex);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failure,
                };
            }
        }
    }
}
