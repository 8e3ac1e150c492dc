/*
 * Reads and writes key/value settings rows, each selected by one of the key constants, and also
 * queries the PostgreSQL server version. The common context handles the single-user-session flag
 * and the reading, adding and updating of the encryption key. The cross-tenant context handles
 * deployment type, telemetry config, the version query, and the encryption-key checks, tenant
 * reassignment and deletes. Flags and telemetry config are stored as JSON text and read back
 * leniently, falling back to false or a disabled default when the stored text is missing or
 * malformed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

/// <inheritdoc cref="ISettingsRepository" />
[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class SettingsRepository : ISettingsRepository
{
    /// <summary>
    /// These constants are the Key column values that select each setting's rows. Changing one
    /// means existing rows are no longer found.
    /// </summary>
    private const string DeploymentTypeKey = "deployment_type";
    private const string EncryptionKeyKey = "encryption_key";
    private const string SingleUserSessionKey = "single_user_session";
    private const string TelemetryConfigKey = "telemetry_config";
    private readonly CommonDbContext _commonDbContext;
    private readonly CrossTenantCommonDbContext _crossTenantCommonDbContext;

    /// <summary>
    /// Quoting the alias keeps the column named exactly Version, which PostgreSQL would otherwise
    /// fold to lower case. The query is a FormattableString with no arguments, the form SqlQuery
    /// accepts.
    /// </summary>
    private readonly FormattableString
        DatabaseVersionSqlCommand =
            $@"SELECT current_setting('server_version') AS ""Version""";

    /// <summary>
    /// Because the property is expression-bodied, each access builds a fresh instance, so a caller
    /// that changes the returned object cannot alter the default seen by later calls.
    /// </summary>
    private static TelemetryConfig DefaultTelemetryConfig => new()
    {
        IsEnabled = false,
        AutoInstrumentation = false,
        OptelCollectors = [],
    };

    public SettingsRepository(CommonDbContext commonDbContext, CrossTenantCommonDbContext crossTenantCommonDbContext)
    {
        _commonDbContext = commonDbContext;
        _crossTenantCommonDbContext = crossTenantCommonDbContext;
    }

    /// <inheritdoc />
    public async Task<PostgreSqlVersion?> GetDatabaseVersion(CancellationToken cancellationToken = default)
    {
        // SqlQuery composes the raw SELECT as a subquery, so the ordering and FirstOrDefault run
        // in the database over its single row.
        return await _crossTenantCommonDbContext.Database.SqlQuery<PostgreSqlVersion>(DatabaseVersionSqlCommand)
            .AsNoTracking()
            .OrderByDescending(s => s.Version)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Settings?> GetDeploymentType(CancellationToken cancellationToken = default)
    {
        return await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == DeploymentTypeKey)
            .AsNoTracking()
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Settings?> GetEncryptionKey(CancellationToken cancellationToken = default)
    {
        return await _commonDbContext.Settings
            .Where(s => s.Key == EncryptionKeyKey)
            .AsNoTracking()
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> HasAnyEncryptionKey(CancellationToken cancellationToken = default)
    {
        return await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == EncryptionKeyKey)
            .AsNoTracking()
            .AnyAsync(cancellationToken);
    }
    /// <inheritdoc />
    public async Task<bool> AddEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        // Version 7 GUIDs begin with a timestamp, so their strings sort in creation order. The
        // readers' descending Id order therefore picks the newest key row.
        var settings = new Settings { Id = Guid.CreateVersion7().ToString(), Key = EncryptionKeyKey, Value = value };
        _commonDbContext.Settings.Add(settings);

        return await _commonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
    /// <inheritdoc />
    public async Task<bool> AddNullEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        // Works like AddEncryptionKey, but saves through the cross-tenant context with TenantId
        // set explicitly to null.
        var settings = new Settings
        {
            Id = Guid.CreateVersion7().ToString(), Key = EncryptionKeyKey, Value = value, TenantId = null
        };
        _crossTenantCommonDbContext.Settings.Add(settings);

        return await _crossTenantCommonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> UpdateEncryptionKey(string value, CancellationToken cancellationToken = default)
    {
        // The fetched row is untracked, so Update attaches it and marks all properties modified.
        // When no key row exists, nothing is created and the result is false.
        var settings = await GetEncryptionKey(cancellationToken);

        if (settings == null)
        {
            return false;
        }

        settings.Value = value;
        _commonDbContext.Settings.Update(settings);

        return await _commonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> UpdateEncryptionKeyTenantId(string? oldTenantId, string? newTenantId,
        CancellationToken cancellationToken = default)
    {
        // Runs one set-based UPDATE without loading rows. When oldTenantId is null, EF Core's null
        // semantics make the comparison match rows whose TenantId is NULL, so this can move the
        // null-tenant key to a tenant.
        return await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == EncryptionKeyKey && s.TenantId == oldTenantId)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.TenantId, newTenantId), cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> HasNullTenantEncryptionKey(CancellationToken cancellationToken = default)
    {
        return await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == EncryptionKeyKey && s.TenantId == null)
            .AsNoTracking()
            .AnyAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> DeleteEncryptionKeyByTenantId(string tenantId, CancellationToken cancellationToken = default)
    {
        // Deletes every encryption-key row for the tenant in one statement, and returns true when
        // at least one row was removed.
        return await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == EncryptionKeyKey && s.TenantId == tenantId)
            .ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<Settings?> GetSingleUserSessionSettings(CancellationToken cancellationToken = default)
    {
        return await _commonDbContext.Settings
            .Where(s => s.Key == SingleUserSessionKey)
            .AsNoTracking()
            .OrderByDescending(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> GetSingleUserSession(CancellationToken cancellationToken = default)
    {
        var settings = await GetSingleUserSessionSettings(cancellationToken);

        // A missing row, or a row with a null value, reads as false.
        if (settings?.Value == null)
        {
            return false;
        }

        try
        {
            // Values are stored as the JSON literals true or false. Text such as "True" fails JSON
            // parsing but succeeds with bool.TryParse in the catch, while anything else, such as
            // "yes", gives false.
            return JsonSerializer.Deserialize<bool>(settings.Value);
        }
        catch (JsonException)
        {
            if (bool.TryParse(settings.Value, out var result))
            {
                return result;
            }
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<bool> AddSingleUserSession(bool value, CancellationToken cancellationToken = default)
    {
        // The value is written as a JSON literal, which GetSingleUserSession parses on its first
        // attempt.
        var settings = new Settings
        {
            Id = Guid.CreateVersion7().ToString(), Key = SingleUserSessionKey, Value = JsonSerializer.Serialize(value)
        };
        _commonDbContext.Settings.Add(settings);

        return await _commonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> UpdateSingleUserSession(bool value, CancellationToken cancellationToken = default)
    {
        // Only the highest-Id row gets the new value. When no row exists, nothing is inserted and
        // the result is false.
        var settings = await GetSingleUserSessionSettings(cancellationToken);

        if (settings == null)
        {
            return false;
        }

        settings.Value = JsonSerializer.Serialize(value);
        _commonDbContext.Settings.Update(settings);

        return await _commonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<TelemetryConfig> GetTelemetryConfig(CancellationToken cancellationToken = default)
    {
        // SingleOrDefaultAsync throws if several rows share the telemetry key, rather than picking
        // one.
        var settings = await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == TelemetryConfigKey)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken);

        if (settings is null || string.IsNullOrWhiteSpace(settings.Value))
        {
            return DefaultTelemetryConfig;
        }

        try
        {
            // Deserialize returns null for the literal null, which also falls back to the default;
            // malformed JSON is caught below.
            return JsonSerializer.Deserialize<TelemetryConfig>(settings.Value) ?? DefaultTelemetryConfig;
        }
        catch (JsonException)
        {
            return DefaultTelemetryConfig;
        }
    }

    public async Task UpdateTelemetryConfig(TelemetryConfig telemetryConfig,
        CancellationToken cancellationToken = default)
    {
        var telemetryConfigJson = JsonSerializer.Serialize(telemetryConfig);
        // This looks the row up through the cross-tenant context; SingleOrDefaultAsync throws if
        // more than one row matches.
        var toUpdateSettings = await _crossTenantCommonDbContext.Settings
            .Where(s => s.Key == TelemetryConfigKey)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken);

        // Inserts a row when none exists, so the method acts as an upsert. The new row's Id is a
        // random GUID.
        if (toUpdateSettings is null)
        {
            _crossTenantCommonDbContext.Settings.Add(new Settings
            {
                Id = Guid.NewGuid().ToString(),
                Key = TelemetryConfigKey,
                Value = telemetryConfigJson
            });
        }
        else
        {
            toUpdateSettings.Value = telemetryConfigJson;
            _crossTenantCommonDbContext.Settings.Update(toUpdateSettings);
        }

        // The method returns nothing, and the row count from the save is discarded.
        await _crossTenantCommonDbContext.SaveChangesAsync(cancellationToken);
    }
}
