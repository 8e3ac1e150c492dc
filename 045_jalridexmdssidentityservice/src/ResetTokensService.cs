/*
 * Answers three reset-token RPC calls arriving over the event bus: add a token, delete the tokens
 * for a user, and get a token by its secure value. OnStarted subscribes one private handler per
 * call, and the bus then invokes that handler with each request event and a cancellation token.
 * Every handler opens its own DI scope, configures the scoped tenant provider from the incoming
 * event, calls the repository, and maps the outcome to an Ok response or an Error response with a
 * response key and message.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

internal sealed class ResetTokensService : IResetTokenService
{
    /// <summary>
    /// Handlers run once per RPC, so a scope factory is kept rather than resolving scoped
    /// repositories once at construction.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    public ResetTokensService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws OperationCanceledException before any
        // subscription is made.
        cancellationToken.ThrowIfCancellationRequested();

        // If one subscription throws, the ones after it are not registered.
        await _eventBusService.SubscribeToAddResetTokenRpc(AddResetTokenHandler, cancellationToken);
        await _eventBusService.SubscribeToDeleteResetTokenRpc(DeleteResetTokenHandler, cancellationToken);
        await _eventBusService.SubscribeToGetResetTokenRpc(GetResetTokenHandler, cancellationToken);
    }

    private async Task<GetResetTokenRpcResponse> GetResetTokenHandler(GetResetTokenRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        IResetTokenRepository resetTokenRepository = scope.ServiceProvider.GetRequiredService<IResetTokenRepository>();

        // The tenant is set from the request before the repository is used, within the same scope
        // the repository was resolved from.
        tenantProvider.ConfigureFromEvent(request);
        // Only BySecureToken is handled, with Input taken as the secure token; any other QueryType
        // returns REST_API_MSG_NOT_SUPPORTED without touching the repository.
        if (request.QueryType == ResetTokensQueryType.BySecureToken)
        {
            var resetToken = await resetTokenRepository.GetBySecureToken(request.Input, cancellationToken);
            if (resetToken is not null)
            {
                return new GetResetTokenRpcResponse
                {
                    Result = RpcResponse.ResultType.Ok,
                    ResetToken = resetToken.ToDto()
                };
            }

            // A lookup that returns null gives an Error with the not-found key, never an Ok with
            // an empty ResetToken.
            return new GetResetTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_RESET_TOKEN_NOT_FOUND",
                ResponseMessage = "Failed to get reset token"
            };
        }
        else
        {
            return new GetResetTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_NOT_SUPPORTED",
                ResponseMessage = "Not supported"
            };
        }
    }

    private async Task<AddResetTokenRpcResponse> AddResetTokenHandler(AddResetTokenRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        IResetTokenRepository resetTokenRepository = scope.ServiceProvider.GetRequiredService<IResetTokenRepository>();

        tenantProvider.ConfigureFromEvent(request);

        // The request DTO is converted with ToEntity, and a false return from Create maps to the
        // add-failed error; exceptions from the repository are not caught here and reach the bus.
        var result = await resetTokenRepository.Create(request.ResetToken.ToEntity(), cancellationToken);
        if (!result)
        {
            return new AddResetTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ADD_RESET_TOKEN_FAILED",
                ResponseMessage = "Failed to add reset token"
            };
        }

        return new AddResetTokenRpcResponse
        {
            Result = RpcResponse.ResultType.Ok
        };
    }

    private async Task<DeleteResetTokenRpcResponse> DeleteResetTokenHandler(DeleteResetTokenRpcEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        IResetTokenRepository resetTokenRepository = scope.ServiceProvider.GetRequiredService<IResetTokenRepository>();

        tenantProvider.ConfigureFromEvent(request);

        // Deletion is keyed by user ID rather than by token, and a false result maps to the
        // delete-failed error.
        var result = await resetTokenRepository.DeleteByUserId(request.UserId, cancellationToken);
        if (result)
        {
            return new DeleteResetTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Ok,
            };
        }

        return new DeleteResetTokenRpcResponse
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_DELETE_RESET_TOKEN_FAILED",
            ResponseMessage = "Failed to delete reset token"
        };
    }
}
