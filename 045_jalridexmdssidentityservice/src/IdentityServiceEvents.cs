/*
 * Holds the message names this identity service uses on the event bus, together with the broker
 * settings for each one. Each name constant is a key in a static table that pairs it with a queue,
 * an exchange, the exchange type and a routing key. GetOptions returns the entry for a given name.
 * Most entries are direct bindings on the user exchange. Notifications, re-encryption commands,
 * acknowledgements, the telemetry request and ABAC traffic each sit on their own exchanges. A
 * separate fanout helper builds options for subscribers that each receive every telemetry
 * reconfiguration message.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// The table is built once, when the class is first used. The constant values must stay unique: a
/// repeated key in the collection initializer throws during type initialization, and every member
/// of this class is then unusable.
/// </summary>
internal static class IdentityServiceEvents
{
    // Exchanges
    private const string UserExchange = "user";
    /// <summary>
    /// Exchange for the NewUser and UpdatedUser messages, which keeps user-change notices apart
    /// from the user request queues.
    /// </summary>
    private const string NotificationExchange = "notification";
    /// <summary>
    /// Exchange shared only by the ABAC query and command queues.
    /// </summary>
    private const string AbacExchange = "abac";

    // Events
    public const string GetUsers = "GetUsersEvent";
    /// <summary>
    /// Each value is the lookup key in the options table, not a queue name or routing key; those
    /// are set separately in each entry.
    /// </summary>
    public const string GetUserQuery = "GetUserQueryEvent";
    public const string RegisterUser = "RegisterUserEvent";
    public const string CreateUser = "CreateUserEvent";
    public const string DeleteUser = "DeleteUserEvent";
    public const string UpdateUser = "UpdateUserEvent";
    public const string GetUserTours = "GetUserToursEvent";
    /// <summary>
    /// Unlike most values, this one and those of ResetPasswordCompleted and AuthenticateUser lack
    /// the Event suffix. Lookups compare the string exactly and case-sensitively, as the default
    /// string comparer of Dictionary does.
    /// </summary>
    public const string FinalizeUserTour = "FinalizeUserTour";

    /// <summary>
    /// Bound on the notification exchange with routing key new_user; UpdatedUser follows the same
    /// pattern with updated_user.
    /// </summary>
    public const string NewUser = "NewUserEvent";
    public const string UpdatedUser = "UpdatedUserEvent";

    /// <summary>
    /// Each of the five API key operations has its own queue on the user exchange; for example,
    /// add_apikey_queue is bound with routing key add_apikey.
    /// </summary>
    public const string AddApiKey = "AddApiKeyEvent";
    public const string DeleteApiKey = "DeleteApiKeyEvent";
    public const string UpdateApiKey = "UpdateApiKeyEvent";
    public const string GetApiKey = "GetApiKeyEvent";
    public const string GetApiKeys = "GetApiKeysEvent";

    /// <summary>
    /// Reset and refresh token operations share the user exchange. Each routing key is the queue
    /// name without its _queue suffix; for example, get_reset_tokens_queue uses get_reset_tokens.
    /// </summary>
    public const string GetResetToken = "GetResetTokenRpcEvent";
    public const string GetRefreshToken = "GetRefreshTokenRpcEvent";
    public const string UpdateRefreshToken = "UpdateRefreshTokenRpcEvent";
    public const string DeleteResetToken = "DeleteResetTokenRpcEvent";
    public const string DeleteRefreshToken = "DeleteRefreshTokenRpcEvent";
    public const string AddResetToken = "AddResetTokenRpcEvent";
    public const string AddRefreshToken = "AddRefreshTokenRpcEvent";
    public const string UpdatePassword = "UpdatePasswordRpcEvent";
    /// <summary>
    /// Built with the EventBusOptions constructor directly rather than the direct helper, on the
    /// gateway_notification exchange; its exchange type is still direct.
    /// </summary>
    public const string ResetPasswordCompleted = "ResetPasswordCompleted";

    public const string AuthenticateUser = "AuthenticateUser";

    /// <summary>
    /// The SSO configuration update, read and import queues all sit on the user exchange.
    /// </summary>
    public const string UpdateSsoConfiguration = "UpdateSsoConfigurationEvent";
    public const string GetSsoConfiguration = "GetSsoConfigurationEvent";
    public const string ImportSsoConfiguration = "ImportSsoConfigurationEvent";


    public const string ImportUsers = "ImportUsersEvent";

    public const string AuthenticateRequest = "AuthenticateRequestEvent";

    public const string RefreshAccessToken = "RefreshAccessTokenEvent";

    /// <summary>
    /// Re-encryption commands for API keys, tokens and SSO arrive on the shared re_encrypt_commands
    /// exchange with short routing keys (api_keys, tokens, sso). The matching Promote and Rollback
    /// messages use the user exchange with full routing keys.
    /// </summary>
    public const string ReEncryptApiKeys = "ReEncryptApiKeysEvent";
    public const string PromoteApiKeys = "PromoteApiKeysEvent";
    public const string RollbackApiKeys = "RollbackApiKeysEvent";
    public const string ReEncryptTokens = "ReEncryptTokensEvent";
    public const string PromoteTokens = "PromoteTokensEvent";
    public const string RollbackTokens = "RollbackTokensEvent";
    /// <summary>
    /// Bound on its own encryption_acknowledged exchange, apart from the re-encryption commands.
    /// </summary>
    public const string DataReEncryptionAcknowledged = "DataReEncryptionAcknowledgedEvent";

    public const string ReEncryptSso = "ReEncryptSsoEvent";
    public const string PromoteSso = "PromoteSsoEvent";
    public const string RollbackSso = "RollbackSsoEvent";

    /// <summary>
    /// This is the only entry given explicit QueueOptions; it sits on the job_dispatcher exchange
    /// with routing key get_telemetry_config.
    /// </summary>
    public const string GetTelemetryConfig = "GetTelemetryConfigEvent";
    /// <summary>
    /// ABAC queries and commands use separate queues on the abac exchange, so each can be consumed
    /// on its own.
    /// </summary>
    public const string AbacQuery = "AbacQueryEvent";
    public const string AbacCommand = "AbacCommandEvent";

    // Exchanges and Queues
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetResetToken, GetDirectEventBusOptions("get_reset_tokens_queue", UserExchange, "get_reset_tokens") },
        { GetRefreshToken, GetDirectEventBusOptions("get_refresh_tokens_queue", UserExchange, "get_refresh_tokens") },
        {
            UpdateRefreshToken,
            GetDirectEventBusOptions("update_refresh_tokens_queue", UserExchange, "update_refresh_tokens")
        },
        {
            DeleteRefreshToken,
            GetDirectEventBusOptions("delete_refresh_tokens_queue", UserExchange, "delete_refresh_tokens")
        },
        { AddRefreshToken, GetDirectEventBusOptions("add_refresh_tokens_queue", UserExchange, "add_refresh_tokens") },
        {
            DeleteResetToken,
            GetDirectEventBusOptions("delete_reset_tokens_queue", UserExchange, "delete_reset_tokens")
        },
        { AddResetToken, GetDirectEventBusOptions("add_reset_tokens_queue", UserExchange, "add_reset_tokens") },
        { GetUsers, GetDirectEventBusOptions("get_users_queue", UserExchange, "get_users") },
        { GetUserQuery, GetDirectEventBusOptions("get_user_query_queue", UserExchange, "get_user_query") },
        { RegisterUser, GetDirectEventBusOptions("register_user_queue", UserExchange, "register_user") },
        { CreateUser, GetDirectEventBusOptions("create_user_queue", UserExchange, "create_user") },
        { DeleteUser, GetDirectEventBusOptions("delete_user_queue", UserExchange, "delete_user") },
        { UpdateUser, GetDirectEventBusOptions("update_user_queue", UserExchange, "update_user") },
        { NewUser, GetDirectEventBusOptions("new_user_queue", NotificationExchange, "new_user") },
        { UpdatedUser, GetDirectEventBusOptions("updated_user_queue", NotificationExchange, "updated_user") },
        { GetUserTours, GetDirectEventBusOptions("get_user_tours_queue", UserExchange, "get_user_tours") },
        { FinalizeUserTour, GetDirectEventBusOptions("finalize_user_tour_queue", UserExchange, "finalize_user_tour") },
        { AddApiKey, GetDirectEventBusOptions("add_apikey_queue", UserExchange, "add_apikey") },
        { DeleteApiKey, GetDirectEventBusOptions("delete_apikey_queue", UserExchange, "delete_apikey") },
        { UpdateApiKey, GetDirectEventBusOptions("update_apikey_queue", UserExchange, "update_apikey") },
        { GetApiKey, GetDirectEventBusOptions("get_apikey_queue", UserExchange, "get_apikey") },
        { GetApiKeys, GetDirectEventBusOptions("get_apikeys_queue", UserExchange, "get_apikeys") },
        { UpdatePassword, GetDirectEventBusOptions("update_password_queue", UserExchange, "update_password") },
        { AuthenticateUser, GetDirectEventBusOptions("authenticate_user_queue", UserExchange, "authenticate_user") },
        {
            ResetPasswordCompleted,
            new EventBusOptions("reset_password_completed_queue", "gateway_notification", "direct",
                "reset_password_completed")
        },
        {
            ReEncryptApiKeys,
            GetDirectEventBusOptions("re_encrypt_api_keys_queue", "re_encrypt_commands", "api_keys")
        },
        {
            PromoteApiKeys,
            GetDirectEventBusOptions("promote_api_keys_queue", UserExchange, "promote_api_keys")
        },
        {
            RollbackApiKeys,
            GetDirectEventBusOptions("rollback_api_keys_queue", UserExchange, "rollback_api_keys")
        },
        { ReEncryptTokens, GetDirectEventBusOptions("re_encrypt_tokens_queue", "re_encrypt_commands", "tokens") },
        { PromoteTokens, GetDirectEventBusOptions("promote_tokens_queue", UserExchange, "promote_tokens") },
        { RollbackTokens, GetDirectEventBusOptions("rollback_tokens_queue", UserExchange, "rollback_tokens") },
        {
            DataReEncryptionAcknowledged,
            GetDirectEventBusOptions("data_re_encryption_acknowledged_queue", "encryption_acknowledged",
                "data_re_encryption_acknowledged")
        },
        { ReEncryptSso, GetDirectEventBusOptions("re_encrypt_sso_queue", "re_encrypt_commands", "sso") },
        { PromoteSso, GetDirectEventBusOptions("promote_sso_queue", UserExchange, "promote_sso") },
        { RollbackSso, GetDirectEventBusOptions("rollback_sso_queue", UserExchange, "rollback_sso") },
        {
            UpdateSsoConfiguration,
            GetDirectEventBusOptions("update_sso_configuration_queue", UserExchange, "update_sso_configuration")
        },
        {
            GetSsoConfiguration,
            GetDirectEventBusOptions("get_sso_configuration_queue", UserExchange, "get_sso_configuration")
        },
        {
            ImportSsoConfiguration,
            GetDirectEventBusOptions("import_sso_configuration_queue", UserExchange, "import_sso_configuration")
        },
        {
            ImportUsers,
            GetDirectEventBusOptions("import_users_queue", UserExchange, "import_users")
        },
        {
            AuthenticateRequest,
            GetDirectEventBusOptions("authenticate_request_queue", UserExchange, "authenticate_request")
        },
        {
            RefreshAccessToken,
            GetDirectEventBusOptions("refresh_access_token_queue", UserExchange, "refresh_access_token")
        },
        {
            GetTelemetryConfig,
            // non-durable, as 012 declares it
            new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null))
        },
        {
            AbacQuery,
            GetDirectEventBusOptions("abac_query_queue", AbacExchange, "abac_query")
        },
        {
            AbacCommand,
            GetDirectEventBusOptions("abac_command_queue", AbacExchange, "abac_command")
        }
    };

    /// <summary>
    /// The indexer lookup throws KeyNotFoundException for an unknown name instead of returning
    /// null. For example, GetOptions("GetUsers") fails because the stored key is "GetUsersEvent".
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }

    /// <summary>
    /// Fixes the exchange type to direct, so a message reaches only the queues bound with a routing
    /// key equal to the one sent; each call returns a new instance.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// A fanout exchange copies every message to each bound queue and ignores routing keys, so each
    /// subscriber needs its own queue name; queue settings come from a default
    /// FanoutSubscriberQueueOptions.
    /// </summary>
    public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string queueName)
    {
        return EventBusOptions.ForFanoutSubscriber(
            queueName,
            "reconfigure_telemetry_exchange",
            new FanoutSubscriberQueueOptions());
    }
}
