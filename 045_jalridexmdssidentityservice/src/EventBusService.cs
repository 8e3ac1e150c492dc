/*
 * Registers the identity service's message handlers on the event bus and sends its outgoing
 * messages. Most methods follow one shape: check the token for cancellation, look up bus options
 * for a fixed key string through IdentityServiceEvents, then pass those options with the callback
 * or message to the EventBus member inherited from EventBusServiceBase. Request-reply handlers go
 * through SubscribeRpc and must return a typed response. One-way handlers go through Subscribe and
 * return only a Task. Outgoing messages go through Publish, or through PublishRpc when a reply is
 * awaited. The classes at the end define the access-control command and query payloads and the
 * command response that two of the handlers use.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.Configuration;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace jalridex.mdss.identity.service;

/// <summary>
/// No fields are declared here. Every method reads the EventBus member supplied by the base class,
/// and no method here depends on another having run first.
/// </summary>
[ExcludeFromCodeCoverage(Justification =
    "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. " +
    "Tested indirectly via integration.")]
internal sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// The factory is only forwarded to EventBusServiceBase, and the EventBus member used by every
    /// method below is obtained there.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory)
        : base(eventBusFactory)
    {
    }

    /// <summary>
    /// This is a request-reply subscription. The callback receives each incoming GetUsersRpcEvent
    /// with a token and must produce a GetUsersRpcResponse, which is the reply type SubscribeRpc's
    /// signature demands. The same three steps repeat in the Subscribe methods below, and only the
    /// key and the message types change.
    /// </summary>
    public async Task SubscribeToGetUsersEvent(
        Func<GetUsersRpcEvent, CancellationToken, Task<GetUsersRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // Because the method is async, an already-cancelled token yields a cancelled Task instead
        // of an exception at the call site, and no subscription is attempted.
        cancellationToken.ThrowIfCancellationRequested();

        // The key string is passed verbatim, so the string and not the method name decides which
        // options are used. Renaming the method leaves the binding unchanged, while editing the
        // string changes the options returned.
        var options = IdentityServiceEvents.GetOptions("GetUsersEvent");
        // Awaiting here means a failure inside SubscribeRpc surfaces through the Task this method
        // returns.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetUserEvent(
        Func<GetUserQueryRpcEvent, CancellationToken, Task<GetUserQueryRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The key differs from the request type's name (GetUserQueryEvent versus
        // GetUserQueryRpcEvent). Keys are not derived from types, so each one must be kept exactly
        // as written.
        var options = IdentityServiceEvents.GetOptions("GetUserQueryEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToRegisterUserEvent(
        Func<RegisterUserEvent, CancellationToken, Task<RegisterUserRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("RegisterUserEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToCreateUserEvent(
        Func<CreateUserEvent, CancellationToken, Task<CreateUserRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("CreateUserEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteUserEvent(
        Func<DeleteUserEvent, CancellationToken, Task<DeleteUserRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("DeleteUserEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateUserEvent(
        Func<UpdateUserEvent, CancellationToken, Task<UpdateUserRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("UpdateUserEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// This method sends a one-way outgoing message. Publish takes the message first and the
    /// options second, and nothing comes back to the caller beyond completion of the Task.
    /// </summary>
    public async Task PublishUpdatedUserEvent(
        UpdatedUserEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("UpdatedUserEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishNewUserEvent(
        NewUserEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("NewUserEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToGetUserToursEvent(
        Func<GetUserToursRpcEvent, CancellationToken, Task<GetUserToursRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("GetUserToursEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToFinalizeUserTourEvent(
        Func<FinalizeUserTourRpcEvent, CancellationToken, Task<FinalizeUserTourRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This key has no Event suffix, unlike most keys here, which again shows that keys are
        // fixed strings and are not built from method or type names.
        var options = IdentityServiceEvents.GetOptions("FinalizeUserTour");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToAddApiKeyEvent(
        Func<AddApiKeyRpcEvent, CancellationToken, Task<AddApiKeyRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("AddApiKeyEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteApiKeyEvent(
        Func<DeleteApiKeyRpcEvent, CancellationToken, Task<DeleteApiKeyRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("DeleteApiKeyEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateApiKeyEvent(
        Func<UpdateApiKeyRpcEvent, CancellationToken, Task<UpdateApiKeyRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("UpdateApiKeyEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetApiKeyEvent(
        Func<GetApiKeyRpcEvent, CancellationToken, Task<GetApiKeyRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("GetApiKeyEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetApiKeysEvent(
        Func<GetApiKeysRpcEvent, CancellationToken, Task<GetApiKeysRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("GetApiKeysEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// From here on, several methods take a token with no default value, so callers must pass one
    /// explicitly.
    /// </summary>
    public async Task SubscribeToAddRefreshTokenRpc(Func<AddRefreshTokenRpcEvent, CancellationToken, Task<AddRefreshTokenRpcResponse>> addRefreshTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This key ends in RpcEvent, while the earlier keys end in Event. The exact string is what
        // counts, so it must not be normalised to match the others.
        var options = IdentityServiceEvents.GetOptions("AddRefreshTokenRpcEvent");
        await EventBus.SubscribeRpc(options, addRefreshTokenHandler, cancellationToken);
    }

    public async Task SubscribeToAddResetTokenRpc(Func<AddResetTokenRpcEvent, CancellationToken, Task<AddResetTokenRpcResponse>> addResetTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("AddResetTokenRpcEvent");
        await EventBus.SubscribeRpc(options, addResetTokenHandler, cancellationToken);
    }

    public async Task SubscribeToDeleteRefreshTokenRpc(Func<DeleteRefreshTokenRpcEvent, CancellationToken, Task<DeleteRefreshTokenRpcResponse>> deleteRefreshTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("DeleteRefreshTokenRpcEvent");
        await EventBus.SubscribeRpc(options, deleteRefreshTokenHandler, cancellationToken);
    }

    public async Task SubscribeToDeleteResetTokenRpc(Func<DeleteResetTokenRpcEvent, CancellationToken, Task<DeleteResetTokenRpcResponse>> deleteResetTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("DeleteResetTokenRpcEvent");
        await EventBus.SubscribeRpc(options, deleteResetTokenHandler, cancellationToken);
    }

    public async Task SubscribeToUpdateRefreshTokenRpc(Func<UpdateRefreshTokenRpcEvent, CancellationToken, Task<UpdateRefreshTokenRpcResponse>> deleteRefreshTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("UpdateRefreshTokenRpcEvent");
        await EventBus.SubscribeRpc(options, deleteRefreshTokenHandler, cancellationToken);
    }

    public async Task SubscribeToGetRefreshTokenRpc(Func<GetRefreshTokenRpcEvent, CancellationToken, Task<GetRefreshTokenRpcResponse>> getRefreshTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("GetRefreshTokenRpcEvent");
        await EventBus.SubscribeRpc(options, getRefreshTokenHandler, cancellationToken);
    }

    public async Task SubscribeToGetResetTokenRpc(Func<GetResetTokenRpcEvent, CancellationToken, Task<GetResetTokenRpcResponse>> getResetTokenHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("GetResetTokenRpcEvent");

        await EventBus.SubscribeRpc(options, getResetTokenHandler, cancellationToken);
    }

    /// <summary>
    /// This method is not async, and it returns the Task from SubscribeRpc directly. A cancelled
    /// token therefore throws OperationCanceledException synchronously to the caller before any
    /// Task exists. In the async methods above, the same condition is captured in the returned Task
    /// instead.
    /// </summary>
    public Task SubscribeToUpdatePasswordEvent(Func<UpdatePasswordRpcEvent, CancellationToken, Task<UpdatePasswordRpcResponse>> resetPasswordHandler, CancellationToken cancellationTokens)
    {
        cancellationTokens.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("UpdatePasswordRpcEvent");

        // Returning the Task unawaited means the caller observes SubscribeRpc's outcome directly,
        // and no async state machine is created for this method.
        return EventBus.SubscribeRpc(options, resetPasswordHandler, cancellationTokens);
    }

    /// <summary>
    /// This method has the same non-async shape as the password subscription. The handler
    /// parameter's name has no effect on which event is bound, because only the key
    /// AuthenticateUser determines that.
    /// </summary>
    public Task SubscribeToAuthenticateUserEvent(Func<AuthenticateUserRpcEvent, CancellationToken, Task<AuthenticateUserRpcResponse>> resetPasswordHandler, CancellationToken cancellationTokens)
    {
        cancellationTokens.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("AuthenticateUser");

        return EventBus.SubscribeRpc(options, resetPasswordHandler, cancellationTokens);
    }

    /// <summary>
    /// This overload is named plainly Publish, and its ResetPasswordCompletedEvent parameter type
    /// alone selects it. Its key, ResetPasswordCompleted, also lacks the Event suffix.
    /// </summary>
    public async Task Publish(ResetPasswordCompletedEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = IdentityServiceEvents.GetOptions("ResetPasswordCompleted");
        await EventBus.Publish(message, options, cancellationToken);
    }

        /// <summary>
        /// This is a one-way subscription. The callback returns a plain Task, so no response object
        /// exists, unlike the SubscribeRpc handlers. The same holds for the eight re-encrypt,
        /// promote and rollback subscriptions that follow.
        /// </summary>
        public async Task SubscribeToReEncryptApiKeysEvent(
            Func<ReEncryptApiKeysEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("ReEncryptApiKeysEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToPromoteApiKeysEvent(
            Func<PromoteApiKeysEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("PromoteApiKeysEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToRollbackApiKeysEvent(
            Func<RollbackApiKeysEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("RollbackApiKeysEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToReEncryptTokensEvent(
            Func<ReEncryptTokensEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("ReEncryptTokensEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToPromoteTokensEvent(
            Func<PromoteTokensEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("PromoteTokensEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToRollbackTokensEvent(
            Func<RollbackTokensEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("RollbackTokensEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToReEncryptSsoEvent(
            Func<ReEncryptSsoEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("ReEncryptSsoEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToPromoteSsoEvent(
            Func<PromoteSsoEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("PromoteSsoEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToRollbackSsoEvent(
            Func<RollbackSsoEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("RollbackSsoEvent");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        /// <summary>
        /// Options here are built from three explicit names instead of being looked up by key, so
        /// changing any of the three strings changes the options regardless of
        /// IdentityServiceEvents.GetOptions. The message is published without waiting for any
        /// reply.
        /// </summary>
        public async Task PublishDataReEncryptionAcknowledgedEvent(
            DataReEncryptionAcknowledgedEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetDirectEventBusOptions(
                "data_re_encryption_acknowledged_queue",
                "encryption_acknowledged",
                "data_re_encryption_acknowledged");
            await EventBus.Publish(message, options, cancellationToken);
        }

        /// <summary>
        /// This method has no early cancellation check, so the token goes to Subscribe without
        /// being tested first. Its options come from a separate fanout helper, and the name passed
        /// is specific to this service.
        /// </summary>
        public async Task SubscribeToReconfigureTelemetryEvent(
            Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            // Because GetOptions is not involved, keyed changes elsewhere in IdentityServiceEvents
            // do not affect this subscription, only changes to this helper or to the name passed.
            var options = IdentityServiceEvents.GetReconfigureTelemetryFanoutEventOptions(
                "reconfigure_telemetry_identity_service");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken);
        }

        /// <summary>
        /// This is the only method that awaits a reply from the other side. It builds the request
        /// itself, so callers supply just a token, and PublishRpc's two type arguments fix both the
        /// request type sent and the response type returned.
        /// </summary>
        public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("GetTelemetryConfigEvent");
            // A new request object is created on every call, and nothing is cached between calls.
            var evt = new GetTelemetryConfigRpcEvent { TenantId = string.Empty };
            // The response object PublishRpc produces is returned as is. A cancellation or a
            // failure there surfaces through this method's Task.
            return await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
                evt, options, cancellationToken);
        }

        /// <summary>
        /// The SSO configuration, user import, authentication, token refresh and access-control
        /// subscriptions from here to the end all use the request-reply shape again.
        /// </summary>
        public async Task SubscribeToUpdateSsoConfigurationEvent(
            Func<UpdateSsoConfigurationRpcEvent, CancellationToken, Task<UpdateSsoConfigurationRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("UpdateSsoConfigurationEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToGetSsoConfigurationEvent(
            Func<GetSsoConfigurationRpcEvent, CancellationToken, Task<GetSsoConfigurationRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("GetSsoConfigurationEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToImportSsoConfigurationEvent(
            Func<ImportSsoConfigurationRpcEvent, CancellationToken, Task<ImportSsoConfigurationRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("ImportSsoConfigurationEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToImportUsersEvent(
            Func<ImportUsersRpcEvent, CancellationToken, Task<ImportUsersRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("ImportUsersEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        /// <summary>
        /// The request type here has no Rpc infix while its response type does. SubscribeRpc pairs
        /// the two through its generic arguments, so the naming difference has no effect.
        /// </summary>
        public async Task SubscribeToAuthenticateRequestEvent(
            Func<AuthenticateRequestEvent, CancellationToken, Task<AuthenticateRequestRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("AuthenticateRequestEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        public async Task SubscribeToRefreshAccessTokenEvent(
            Func<RefreshAccessTokenEvent, CancellationToken, Task<RefreshAccessTokenRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("RefreshAccessTokenEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        /// <summary>
        /// This binds the AbacQueryRpcEvent payload defined below to its handler through the
        /// AbacQueryEvent key.
        /// </summary>
        public async Task SubscribeToAbacQueryEvent(
            Func<AbacQueryRpcEvent, CancellationToken, Task<AbacQueryRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("AbacQueryEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }

        /// <summary>
        /// This pairs AbacCommandRpcEvent with AbacCommandRpcResponse, both defined below, so
        /// changing either class changes what this handler receives or must return.
        /// </summary>
        public async Task SubscribeToAbacCommandEvent(
            Func<AbacCommandRpcEvent, CancellationToken, Task<AbacCommandRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = IdentityServiceEvents.GetOptions("AbacCommandEvent");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
        }
}

/// <summary>
/// One payload type covers every access-control command. Only CommandType must be set, and every
/// other member is nullable, so a sender fills only the members its command needs and the rest stay
/// null. All members are init-only, so a message cannot be altered after it is constructed.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AbacCommandRpcEvent : EventBusInternalMessage
{
    public required AbacCommandType CommandType { get; init; }
    public string? RoleName { get; init; }
    /// <summary>
    /// ID lists are nullable instead of defaulting to empty, so a list that was not supplied
    /// arrives as null. Code that iterates PermissionIds or RoleIds has to test for null first.
    /// </summary>
    public List<Guid>? PermissionIds { get; init; }
    public Guid? TemplateRoleId { get; init; }
    public string? UserId { get; init; }
    public Guid? RoleId { get; init; }
    /// <summary>
    /// Because this is a nullable DateTime, null means no value was given, which is distinct from
    /// any actual point in time.
    /// </summary>
    public DateTime? ExpiresAt { get; init; }
    public Guid? RoleBindingId { get; init; }
    public List<Guid>? RoleIds { get; init; }
    public Guid? PermissionId { get; init; }
    public Guid? UserPermissionId { get; init; }
    /// <summary>
    /// This carries action and resource pairs (see PermissionDefinitionDto), whereas the other list
    /// members carry only identifiers.
    /// </summary>
    public List<PermissionDefinitionDto>? PermissionDefinitions { get; init; }
}

/// <summary>
/// This is the query payload. QueryType is required, and the user, role and permission identifiers
/// are optional and stay null when not set.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AbacQueryRpcEvent : EventBusInternalMessage
{
    public required AbacQueryType QueryType { get; init; }
    /// <summary>
    /// This is a plain bool, so an unset value reads as false rather than null. A sender that wants
    /// permissions included must set it to true explicitly.
    /// </summary>
    public bool IncludePermissions { get; init; }
    public string? UserId { get; init; }
    public Guid? RoleId { get; init; }
    public Guid? PermissionId { get; init; }
}

/// <summary>
/// Both members are nullable, so a response may carry a role, a permission, both or neither. A
/// reader must test each one for null before using it.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AbacCommandRpcResponse : RpcResponse
{
    public RoleDto? Role { get; init; }
    public PermissionDto? Permission { get; init; }
}

/// <summary>
/// DTO for passing permission definitions across the RPC boundary.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class PermissionDefinitionDto
{
    /// <summary>
    /// Both properties are required, so an object initializer that omits either one does not
    /// compile. Unlike the other types in this file, this DTO is public.
    /// </summary>
    public required string Action { get; init; }
    /// <summary>
    /// Resource is paired with Action, and neither has a default value, so a definition built in
    /// code always carries both strings.
    /// </summary>
    public required string Resource { get; init; }
}
