/*
 * Bridges scan pool requests from the event bus to MediatR commands and queries, and returns the
 * outcome as RPC responses. OnStarted registers one handler per operation: add, update, delete,
 * get one, get many and import. For each incoming message, a handler opens a fresh DI scope and
 * sets that scope's tenant from the message. It then sends the matching request through the
 * scope's mediator and copies the result fields into the response type. Any exception inside the
 * scope is logged through the source-generated log methods and becomes a generic Unsuccessful
 * response instead of propagating to the bus.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files" )]
internal sealed partial class ScanPoolService : IScanPoolService
{
    /// <summary>
    /// Not null-checked, unlike the other dependencies. The LoggerMessage source generator finds
    /// this ILogger field and writes through it, so the log methods at the end of the class depend
    /// on it.
    /// </summary>
    private ILogger<ScanPoolService> _logger;
    /// <summary>
    /// Stored as the general bus interface but cast to IScanPoolEventBusService on every subscribe,
    /// so the registered implementation must also implement that interface or OnStarted throws
    /// InvalidCastException.
    /// </summary>
    private readonly IEventBusService _eventBusService;
    /// <summary>
    /// A new scope is created per message, so scoped services such as the tenant provider and
    /// mediator are never shared between concurrent messages.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Null bus or scope factory fail fast here rather than at the first subscription or message.
    /// </summary>
    public ScanPoolService(IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory, ILogger<ScanPoolService> logger)
    {
        _logger = logger;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    }

    /// <summary>
    /// The subscriptions are awaited one after another in this order, so if one throws, the ones
    /// after it are never registered and the service is left partly subscribed.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken)
    {
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToAddScanPoolEvent(AddScanPoolEventHandler, cancellationToken);
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToUpdateScanPoolEvent(UpdateScanPoolEventHandler, cancellationToken);
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToDeleteScanPoolEvent(DeleteScanPoolEventHandler, cancellationToken);
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToGetSingleScanPoolEvent(GetSingleScanPoolEventHandler, cancellationToken);
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToGetMultipleScanPoolsEvent(GetMultipleScanPoolsEventHandler, cancellationToken);
        await ((IScanPoolEventBusService)_eventBusService).SubscribeToImportScanPoolEvent(ImportScanPoolEventHandler, cancellationToken);
    }

    private async Task<AddScanPoolRpcResponse> AddScanPoolEventHandler(AddScanPoolEvent message, CancellationToken cancellationToken)
    {
        // Sits outside the try, so a token already cancelled on arrival surfaces to the bus as
        // OperationCanceledException instead of being turned into an Unsuccessful response.
        cancellationToken.ThrowIfCancellationRequested();

        // Disposed when the method returns, on both the success and the catch path, which also
        // releases the tenant setting made below.
        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // Must run before mediator.Send. The mediator came from this same scope, so the
            // handlers it resolves see this tenant and not one left over from another message.
            tenantProvider.SetTenantId(message.TenantId);

            var result = await mediator.Send(new AddScanPoolCommandRequest
            {
                ScanPool = message.ScanPool,
                UserInfo = message.UserInfo
            }, cancellationToken);

            // The result code is cast between enums by numeric value. If the command's code is 1,
            // the response gets whatever RpcResponse.ResultType member has value 1, so both enums
            // must keep their numbering in step.
            return new AddScanPoolRpcResponse
            {
                ScanPoolId = result.ScanPoolId,
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            // The catch covers service resolution, the tenant setting and the command itself,
            // including a cancellation raised during Send. Every such failure is reported only as
            // this fixed key and message, and ScanPoolId stays at its default.
            LogUnableToAddScanPool(ex);
            return new AddScanPoolRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    private async Task<UpdateScanPoolRpcResponse> UpdateScanPoolEventHandler(UpdateScanPoolEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Same scope-per-message pattern as the add handler; the tenant must be set before the
        // command is sent.
        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            // The pool id comes from the message separately from the ScanPool payload; both are
            // passed through as received.
            var result = await mediator.Send(new UpdateScanPoolCommandRequest()
            {
                Id = message.ScanPoolId,
                ScanPool = message.ScanPool,
                UserInfo = message.UserInfo
            }, cancellationToken);

            return new UpdateScanPoolRpcResponse
            {
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            // On failure, only the result code, key and message are filled; the underlying
            // exception is only logged.
            LogUnableToUpdateScanPool(ex);
            return new UpdateScanPoolRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    private async Task<DeleteScanPoolRpcResponse> DeleteScanPoolEventHandler(DeleteScanPoolEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            // Only the id and user info are forwarded; the message carries no payload for a
            // delete.
            var result = await mediator.Send(new DeleteScanPoolCommandRequest()
            {
                ScanPoolId = message.ScanPoolId,
                UserInfo = message.UserInfo
            }, cancellationToken);

            return new DeleteScanPoolRpcResponse
            {
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            LogUnableToDeleteScanPool(ex);
            return new DeleteScanPoolRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Unlike the commands, the query carries no UserInfo; only the filter and the scope's tenant
    /// shape the lookup.
    /// </summary>
    private async Task<GetSingleScanPoolRpcResponse> GetSingleScanPoolEventHandler(GetSingleScanPoolEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            var result = await mediator.Send(new GetSingleScanPoolQueryRequest
            {
                SingleScanPoolFilter = message.SingleScanPoolFilter
            }, cancellationToken);

            // ScanPool is copied straight from the query result, so whatever the query returns for
            // a miss is passed through unchanged.
            return new GetSingleScanPoolRpcResponse
            {
                ScanPool = result.ScanPool,
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            LogUnableToGetScanPool(ex);
            // The fallback leaves ScanPool unset, so callers must check Result before reading it.
            return new GetSingleScanPoolRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    private async Task<GetMultipleScanPoolsRpcResponse> GetMultipleScanPoolsEventHandler(GetMultipleScanPoolsEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            // The query is sent with no fields set. TenantId is the only part of the message that
            // reaches it, through the tenant provider.
            var result = await mediator.Send(new GetMultipleScanPoolsQueryRequest(), cancellationToken);

            // The ScanPools collection is handed over as returned by the query, not re-filtered
            // here.
            return new GetMultipleScanPoolsRpcResponse
            {
                ScanPools = result.ScanPools,
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            LogUnableToGetScanPools(ex);
            return new GetMultipleScanPoolsRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    private async Task<ImportScanPoolRpcResponse> ImportScanPoolEventHandler(ImportScanPoolEvent message, CancellationToken cancellationToken)
    {
        // Import follows the same shape as add but returns two ids from the command result.
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var mediator = (IMediator)scope.ServiceProvider.GetRequiredService<IMediator>();

            // Set TenantId for tenant isolation
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(message.TenantId);

            var result = await mediator.Send(new ImportScanPoolCommandRequest
            {
                ScanPool = message.ScanPool,
                UserInfo = message.UserInfo
            }, cancellationToken);

            // ReplacedDefaultPoolId is copied alongside the imported pool's id; both stay at their
            // defaults in the error response.
            return new ImportScanPoolRpcResponse
            {
                ImportedScanPoolId = result.ImportedScanPoolId,
                ReplacedDefaultPoolId = result.ReplacedDefaultPoolId,
                Result = (RpcResponse.ResultType)result.Result,
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage,
            };
        }
        catch (Exception ex)
        {
            LogUnableToImportScanPool(ex);
            return new ImportScanPoolRpcResponse
            {
                Result = RpcResponse.ResultType.Unsuccessful,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// The generated methods log at Error with a constant text and attach the exception as the log
    /// entry's exception, so the stack trace comes from the exception and not the message.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to add scan pool")]
    private partial void LogUnableToAddScanPool(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to update scan pool")]
    private partial void LogUnableToUpdateScanPool(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to delete scan pool")]
    private partial void LogUnableToDeleteScanPool(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to get scan pool")]
    private partial void LogUnableToGetScanPool(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to get scan pools")]
    private partial void LogUnableToGetScanPools(Exception ex);

    /// <summary>
    /// Each operation has its own log method, which keeps the failing operation identifiable in
    /// logs even though every caller receives the same generic error key.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to import scan pool")]
    private partial void LogUnableToImportScanPool(Exception ex);
}
