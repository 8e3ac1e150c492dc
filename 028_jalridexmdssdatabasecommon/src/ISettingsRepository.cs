/*
 * Contract over typed accessors to single Settings entries plus a server version query; each
 * setting has its own get, add and update methods instead of a generic key lookup.
 */
namespace jalridex.mdss.database.common;

/// <summary>
/// Key/value settings (deployment type, encryption key, single user session, telemetry) and the
/// database server version.
/// </summary>
public interface ISettingsRepository
{
    /// <summary>
    /// Nullable result, so a version that cannot be read comes back as null.
    /// </summary>
    Task<PostgreSqlVersion?> GetDatabaseVersion(CancellationToken cancellationToken = default);
    Task<Settings?> GetDeploymentType(CancellationToken cancellationToken = default);
    Task<Settings?> GetEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> HasAnyEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> AddEncryptionKey(string value, CancellationToken cancellationToken = default);
    Task<bool> AddNullEncryptionKey(string value, CancellationToken cancellationToken = default);
    Task<bool> UpdateEncryptionKey(string value, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both tenant ids are nullable, so an encryption key row can be moved from or to a null tenant
    /// id; HasNullTenantEncryptionKey checks for a row in that null-tenant state.
    /// </summary>
    Task<bool> UpdateEncryptionKeyTenantId(string? oldTenantId, string? newTenantId, CancellationToken cancellationToken = default);
    Task<bool> HasNullTenantEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> DeleteEncryptionKeyByTenantId(string tenantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the whole nullable Settings row, while GetSingleUserSession below yields just the
    /// bool.
    /// </summary>
    Task<Settings?> GetSingleUserSessionSettings(CancellationToken cancellationToken = default);
    Task<bool> GetSingleUserSession(CancellationToken cancellationToken = default);
    Task<bool> AddSingleUserSession(bool value, CancellationToken cancellationToken = default);
    Task<bool> UpdateSingleUserSession(bool value, CancellationToken cancellationToken = default);
    /// <summary>
    /// Declared non-nullable, and UpdateTelemetryConfig writes a whole TelemetryConfig back.
    /// </summary>
    Task<TelemetryConfig> GetTelemetryConfig(CancellationToken cancellationToken = default);
    Task UpdateTelemetryConfig(TelemetryConfig telemetryConfig, CancellationToken cancellationToken = default);
}
