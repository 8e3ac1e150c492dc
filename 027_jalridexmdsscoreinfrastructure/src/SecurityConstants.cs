/*
 * Groups security names: ABAC role strings, plus small enums for API key log actions and results,
 * key scope and type, audit log levels, and auth token type.
 */
namespace jalridex.mdss.core.infrastructure;

public static class AbacRoleNames
{
    public const string SsoAdministrator = "SsoAdministrator";
    public const string SsoReadOnlyAdministrator = "SsoReadOnlyAdministrator";
    public const string TenantAdministrator = "TenantAdministrator";
    public const string SystemAdministrator = "SystemAdministrator";
    public const string ReadOnlyAdministrator = "ReadOnlyAdministrator";
    public const string Administrator = "Administrator";
}

public enum ApiKeyLogAction
{
    Add,
    Update,
    Delete
}

public enum ApiKeyLogResult
{
    /// <summary>
    /// Success is pinned to 0; the failure codes follow as 1 to 5.
    /// </summary>
    Success = 0,
    FailedAction,
    FailedUserNotFound,
    FailedApiKeyNotFound,
    FailedApiKeyAlreadyExists,
    FailedEncryptionKeyRotationInProgress
}

public enum ApiKeyScope
{
    General
}

public enum ApiKeyType
{
    User
}

/// <summary>
/// Debug through Error take values 0 to 3, and Critical is set to 4 explicitly. The aliases reuse
/// these values, so Attempt equals Error (3) and Forensics equals Debug (0).
/// </summary>
public enum AuditLogLevel
{
    Debug,
    Info,
    Warn,
    Error,
    Information = Info,
    Warning = Warn,
    Critical = 4,
    // Names the workflow manager (061) uses.
    Success = Info, Attempt = Error, Default = Info, Medium = Info, Important = Warn, Forensics = Debug,
}

public enum AuthTokenType
{
    SessionToken
}
