/*
 * Subscribes four RPC handlers that add, delete, update and read refresh tokens. Each handler
 * opens its own DI scope and configures that scope's tenant provider from the incoming event
 * before any data call. Add and update call the repository directly and report a fixed error key
 * when it returns false. Delete and get go through the mediator and pass its response key and
 * message through. Exceptions are not caught here.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using MediatR;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class RefreshTokensService : IRefreshTokenService
{
    /// <summary>
    /// Resolving through a new scope per request keeps scoped services, such as the tenant
    /// provider, separate between concurrent requests.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    public RefreshTokensService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService;
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // A cancelled token throws before any subscription is made, so none of the four handlers
        // is registered.
        cancellationToken.ThrowIfCancellationRequested();
        
        await _eventBusService.SubscribeToAddRefreshTokenRpc(AddRefreshTokenHandler, cancellationToken)
            .ConfigureAwait(false);
        await _eventBusService.SubscribeToDeleteRefreshTokenRpc(DeleteRefreshTokenHandler, cancellationToken)
            .ConfigureAwait(false);
        await _eventBusService.SubscribeToUpdateRefreshTokenRpc(UpdateRefreshTokenHandler, cancellationToken)
            .ConfigureAwait(false);
        await _eventBusService.SubscribeToGetRefreshTokenRpc(GetRefreshTokenHandler, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<AddRefreshTokenRpcResponse> AddRefreshTokenHandler(AddRefreshTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // The scope, and everything resolved from it, is disposed when the method returns, after
        // the awaited repository call.
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var refreshTokenRepository = scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>();

        // The tenant must be configured before Add, because the repository comes from the same
        // scope.
        tenantProvider.ConfigureFromEvent(request);
        var isAdded = await refreshTokenRepository.Add(request.AuthToken.ToEntity(), cancellationToken)
            .ConfigureAwait(false);
        
        // A false return yields an error response rather than an exception; no detail from the
        // repository is passed on.
        if (!isAdded)
            return new()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ADD_REFRESH_TOKEN_FAILED",
                ResponseMessage = "Failed to add refresh token"
            };
        return new() { Result = RpcResponse.ResultType.Success };
    }
    
    private async Task<DeleteRefreshTokenRpcResponse> DeleteRefreshTokenHandler(DeleteRefreshTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        tenantProvider.ConfigureFromEvent(request);

        // The event's Type is forwarded as QueryToCall, leaving the choice of delete query to the
        // mediator handler.
        var response = await mediator.Send(new DeleteRefreshTokenCommandRequest
        {
            Input = request.Input,
            QueryToCall = request.Type
        }, cancellationToken).ConfigureAwait(false);
        
        // Any non-success result, not only an explicit error, becomes Error; DeletedCount is
        // filled only on success.
        if (response.Result != HandlerResponse.ResultType.Success)
            return new()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage
            };
        return new() { Result = RpcResponse.ResultType.Success, DeletedCount = response.DeletedCount };
    }
    
    private async Task<UpdateRefreshTokenRpcResponse> UpdateRefreshTokenHandler(UpdateRefreshTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var refreshTokenRepository = scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>();

        tenantProvider.ConfigureFromEvent(request);
        // Without an ExpirationTime the request leaves the expiry as it is, so there is nothing
        // to update.
        if (request.ExpirationTime is null)
            return new() { Result = RpcResponse.ResultType.Success };
        // Only the expiry is changed; Value is safe because the null case already returned.
        var isUpdated = await refreshTokenRepository.Update(request.RefreshTokenId,
            AuthTokenUpdateDefinitions.ExpirationTime(request.ExpirationTime.Value), cancellationToken)
            .ConfigureAwait(false);
        
        // False from Update gets its own fixed error key, separate from the add failure key.
        if (!isUpdated)
            return new()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_REFRESH_TOKEN_FAILED",
                ResponseMessage = "Failed to update refresh token"
            };
        return new() { Result = RpcResponse.ResultType.Success };
    }
    
    private async Task<GetRefreshTokenRpcResponse> GetRefreshTokenHandler(GetRefreshTokenRpcEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        tenantProvider.ConfigureFromEvent(request);

        // The event's QueryType selects which lookup the mediator handler runs.
        var response = await mediator.Send(new GetRefreshTokenQueryRequest
        {
            Input = request.Input,
            QueryToCall = request.QueryType
        }, cancellationToken).ConfigureAwait(false);
        
        // As with delete, any non-success result becomes Error with the handler's key and message.
        if (response.Result != HandlerResponse.ResultType.Success)
            return new()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage
            };
        
        // Both the single RefreshToken and the AuthTokens collection are copied, so the caller
        // receives whichever the chosen query filled.
        return new() { Result = RpcResponse.ResultType.Success, RefreshToken = response.RefreshToken, AuthTokens = response.AuthTokens};
    }
}
