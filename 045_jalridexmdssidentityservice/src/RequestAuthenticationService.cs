/*
 * Subscribes two RPC handlers: one authenticates a request by JWT or API key, the other refreshes
 * an access token. Each handler opens a DI scope, configures the tenant from the event and sends a
 * mediator command. It then builds the RPC response by casting the handler's result enum and
 * copying its key, message and payload. Cancellation inside the try becomes an error response with
 * a dedicated key and an information-level log. Any other exception becomes a generic error
 * response with an error log.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.singlesignon;
using MediatR;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class RequestAuthenticationService : IRequestAuthenticationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// One log template is shared by both cancellation branches.
    /// </summary>
    private const string CancelledMessageTemplate = "Operation was cancelled";
    private readonly IEventBusService _eventBusService;

    public RequestAuthenticationService(IServiceScopeFactory serviceScopeFactory,
        IEventBusService eventBusService)
    {
        _serviceScopeFactory = serviceScopeFactory;
        // Only the event bus is null-checked; a null scope factory would surface later, inside the
        // try.
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Authentication is subscribed before token refresh, and each step is logged once it
        // completes.
        await _eventBusService.SubscribeToAuthenticateRequestEvent(AuthenticateRequestEventHandler, cancellationToken);
        Log.Information("Subscribed to AuthenticateRequestEvent.");

        await _eventBusService.SubscribeToRefreshAccessTokenEvent(RefreshAccessTokenEventHandler, cancellationToken);
        
        Log.Information("Subscribed to RefreshAccessTokenEvent.");
    }
    
    private async Task<AuthenticateRequestRpcResponse> AuthenticateRequestEventHandler(AuthenticateRequestEvent message, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so a token already cancelled on entry throws to the
        // caller instead of producing the cancelled response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            tenantProvider.ConfigureFromEvent(message);

            // The auth type picks the command; both branches pass message.Token, under different
            // property names.
            switch (message.AuthType)
            {
                case RequestAuthenticationTypeDto.JwtToken:
                    var jwtRequest = new AuthenticateJwtCommandRequest()
                    {
                        JwtToken = message.Token,
                        ShouldExtendSession = message.ShouldExtendSession
                    };
                    var jwtResponse = await mediator.Send(jwtRequest, cancellationToken);
                    // The Result cast maps by underlying integer value, so the handler's result
                    // enum and RpcResponse.ResultType must keep matching numbering.
                    return new AuthenticateRequestRpcResponse
                    {
                        Result = (RpcResponse.ResultType)jwtResponse.Result,
                        ResponseKey = jwtResponse.ResponseKey,
                        ResponseMessage = jwtResponse.ResponseMessage,
                        User = jwtResponse.User,
                        Claims = jwtResponse.Claims.Select(c => new ClaimDto { Type = c.Type, Value = c.Value }).ToList(),
                    };
                // API key authentication sends only the key; ShouldExtendSession applies only to
                // JWTs.
                case RequestAuthenticationTypeDto.ApiKey:
                    var apiKeyRequest = new AuthenticateApiKeyCommandRequest()
                    {
                        ApiKey = message.Token
                    };
                    var apiKeyResponse = await mediator.Send(apiKeyRequest, cancellationToken);
                    return new AuthenticateRequestRpcResponse
                    {
                        Result = (RpcResponse.ResultType)apiKeyResponse.Result,
                        ResponseKey = apiKeyResponse.ResponseKey,
                        ResponseMessage = apiKeyResponse.ResponseMessage,
                        User = apiKeyResponse.User,
                        Claims = apiKeyResponse.Claims.Select(c => new ClaimDto { Type = c.Type, Value = c.Value }).ToList(),
                    };
                default:
                    // An unknown auth type throws here, and the first catch turns it into the
                    // generic error response.
                    throw new ArgumentException(nameof(message.AuthType));
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Unable to authenticate request.");
            return new AuthenticateRequestRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is logged at information level, not as an error.
            Log.Information(ex, CancelledMessageTemplate);
            return new AuthenticateRequestRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                ResponseMessage = "Operation was cancelled."
            };
        }
    }
    
    private async Task<RefreshAccessTokenRpcResponse> RefreshAccessTokenEventHandler(RefreshAccessTokenEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

            tenantProvider.ConfigureFromEvent(message);

            // Both tokens are forwarded unchanged; any validation happens in the mediator handler.
            var response = await mediator.Send(new RefreshAccessTokenCommandRequest
            {
                AccessToken = message.AccessToken,
                RefreshToken = message.RefreshToken
            }, cancellationToken);
            
            // Tokens and expiry times are copied whatever the result, so on failure they carry
            // whatever the handler left in them.
            return new RefreshAccessTokenRpcResponse
            {
                Result = (RpcResponse.ResultType)response.Result,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                RefreshToken = response.RefreshToken,
                RefreshTokenExpiryTime = response.RefreshTokenExpiryTime,
                AccessToken = response.AccessToken,
                AccessTokenExpiryTime = response.AccessTokenExpiryTime
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Failures are reduced to a generic key and message; the exception detail appears only
            // in the log.
            Log.Error(e, "Unable to refresh access token.");
            return new RefreshAccessTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return new RefreshAccessTokenRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                ResponseMessage = "Operation was cancelled."
            };
        }
    }
}
