/*
 * Abstracts the message bus for the identity service. Most members subscribe a callback:
 * request-reply handlers receive an event plus a cancellation token and return the matching RPC
 * response type, while the handlers for key rotation and telemetry return a bare Task and produce
 * no reply. A few members publish instead, and one of them awaits a typed response, so the service
 * acts both as responder and as requester. The interface extends IAsyncDisposable, so whoever owns
 * an instance should dispose it with DisposeAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus;

namespace jalridex.mdss.identity.service;

internal interface IEventBusService : IAsyncDisposable
{
    /// <summary>
    /// User queries and requests that change user lifecycle; each callback's result type names the
    /// RPC response for that request.
    /// </summary>
    Task SubscribeToGetUsersEvent(Func<GetUsersRpcEvent, CancellationToken, Task<GetUsersRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetUserEvent(Func<GetUserQueryRpcEvent, CancellationToken, Task<GetUserQueryRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRegisterUserEvent(Func<RegisterUserEvent, CancellationToken, Task<RegisterUserRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToCreateUserEvent(Func<CreateUserEvent, CancellationToken, Task<CreateUserRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteUserEvent(Func<DeleteUserEvent, CancellationToken, Task<DeleteUserRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateUserEvent(Func<UpdateUserEvent, CancellationToken, Task<UpdateUserRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Outgoing notifications take no callback and return only a Task, so publishing yields no
    /// reply.
    /// </summary>
    Task PublishUpdatedUserEvent(UpdatedUserEvent message, CancellationToken cancellationToken = default);
    Task PublishNewUserEvent(NewUserEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToGetUserToursEvent(Func<GetUserToursRpcEvent, CancellationToken, Task<GetUserToursRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToFinalizeUserTourEvent(Func<FinalizeUserTourRpcEvent, CancellationToken, Task<FinalizeUserTourRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Requests to manage API keys; each handler returns the RPC response that matches its event.
    /// </summary>
    Task SubscribeToAddApiKeyEvent(Func<AddApiKeyRpcEvent, CancellationToken, Task<AddApiKeyRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteApiKeyEvent(Func<DeleteApiKeyRpcEvent, CancellationToken, Task<DeleteApiKeyRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateApiKeyEvent(Func<UpdateApiKeyRpcEvent, CancellationToken, Task<UpdateApiKeyRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetApiKeyEvent(Func<GetApiKeyRpcEvent, CancellationToken, Task<GetApiKeyRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetApiKeysEvent(Func<GetApiKeysRpcEvent, CancellationToken, Task<GetApiKeysRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike most members, these subscriptions for refresh and reset tokens give the cancellation
    /// token no default, so callers must pass one.
    /// </summary>
    Task SubscribeToAddRefreshTokenRpc(Func<AddRefreshTokenRpcEvent, CancellationToken, Task<AddRefreshTokenRpcResponse>> addRefreshTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToAddResetTokenRpc(Func<AddResetTokenRpcEvent, CancellationToken, Task<AddResetTokenRpcResponse>> addResetTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToDeleteRefreshTokenRpc(Func<DeleteRefreshTokenRpcEvent, CancellationToken, Task<DeleteRefreshTokenRpcResponse>> deleteRefreshTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToDeleteResetTokenRpc(Func<DeleteResetTokenRpcEvent, CancellationToken, Task<DeleteResetTokenRpcResponse>> deleteResetTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToUpdateRefreshTokenRpc(Func<UpdateRefreshTokenRpcEvent, CancellationToken, Task<UpdateRefreshTokenRpcResponse>> deleteRefreshTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToGetRefreshTokenRpc(Func<GetRefreshTokenRpcEvent, CancellationToken, Task<GetRefreshTokenRpcResponse>> getRefreshTokenHandler, CancellationToken cancellationToken);
    Task SubscribeToGetResetTokenRpc(Func<GetResetTokenRpcEvent, CancellationToken, Task<GetResetTokenRpcResponse>> getResetTokenHandler, CancellationToken cancellationToken);
    /// <summary>
    /// The subscriptions for password update and user authentication likewise require an explicit
    /// cancellation token.
    /// </summary>
    Task SubscribeToUpdatePasswordEvent(Func<UpdatePasswordRpcEvent, CancellationToken, Task<UpdatePasswordRpcResponse>> resetPasswordHandler, CancellationToken cancellationTokens);
    Task SubscribeToAuthenticateUserEvent(Func<AuthenticateUserRpcEvent, CancellationToken, Task<AuthenticateUserRpcResponse>> resetPasswordHandler, CancellationToken cancellationTokens);
    /// <summary>
    /// Only the parameter type tells this publish apart, since its name names no event.
    /// </summary>
    Task Publish(ResetPasswordCompletedEvent message, CancellationToken cancellationToken);
    /// <summary>
    /// API keys, tokens and SSO data each get a re-encrypt, promote and rollback handler; these
    /// callbacks return a bare Task, so no reply is produced for each event.
    /// </summary>
    Task SubscribeToReEncryptApiKeysEvent(Func<ReEncryptApiKeysEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToPromoteApiKeysEvent(Func<PromoteApiKeysEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRollbackApiKeysEvent(Func<RollbackApiKeysEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToReEncryptTokensEvent(Func<ReEncryptTokensEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToPromoteTokensEvent(Func<PromoteTokensEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRollbackTokensEvent(Func<RollbackTokensEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToReEncryptSsoEvent(Func<ReEncryptSsoEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToPromoteSsoEvent(Func<PromoteSsoEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRollbackSsoEvent(Func<RollbackSsoEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// An outgoing acknowledgement, sent as a plain publish with no reply.
    /// </summary>
    Task PublishDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// Telemetry reconfiguration is also a subscription with no response.
    /// </summary>
    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Get, update and import of the SSO configuration are request-reply handlers.
    /// </summary>
    Task SubscribeToUpdateSsoConfigurationEvent(Func<UpdateSsoConfigurationRpcEvent, CancellationToken, Task<UpdateSsoConfigurationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetSsoConfigurationEvent(Func<GetSsoConfigurationRpcEvent, CancellationToken, Task<GetSsoConfigurationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportSsoConfigurationEvent(Func<ImportSsoConfigurationRpcEvent, CancellationToken, Task<ImportSsoConfigurationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportUsersEvent(Func<ImportUsersRpcEvent, CancellationToken, Task<ImportUsersRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Request authentication and access-token refresh are request-reply handlers.
    /// </summary>
    Task SubscribeToAuthenticateRequestEvent(Func<AuthenticateRequestEvent, CancellationToken, Task<AuthenticateRequestRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRefreshAccessTokenEvent(Func<RefreshAccessTokenEvent, CancellationToken, Task<RefreshAccessTokenRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Here the service is the requester: it publishes a request for the telemetry configuration
    /// and awaits the typed response.
    /// </summary>
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
    /// <summary>
    /// Access-control reads and writes arrive on separate query and command subscriptions.
    /// </summary>
    Task SubscribeToAbacQueryEvent(Func<AbacQueryRpcEvent, CancellationToken, Task<AbacQueryRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToAbacCommandEvent(Func<AbacCommandRpcEvent, CancellationToken, Task<AbacCommandRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
}
