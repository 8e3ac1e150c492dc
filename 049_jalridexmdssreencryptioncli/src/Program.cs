/*
 * Creates or rotates the application's data-encryption key in a PostgreSQL database, chosen by one
 * command-line argument. Main reads the connection string from POSTGRESQL_URL and builds a small
 * service container for the settings repository and cipher factory. It then opens a raw Npgsql
 * connection and makes sure the schema and the settings table exist. "create" stores a fresh key
 * only when none is present. "rotate" also runs only when no key is present: it generates a key
 * and, in one transaction on that connection, moves encrypted columns from the legacy cipher to
 * the new key, stores the key in settings and records a completion row in the migrations history,
 * rolling all of it back on any exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.security;

namespace jalridex.mdss.reencryption.cli;

internal static class Program
{
    private const string SecretFieldName = "Secret";
    /// <summary>
    /// Order matters: TryGetSecretWithFallback returns the first entry whose value is not blank. A
    /// credentials object holding both "Secret" and "Password" therefore uses "Secret", because it
    /// is listed first.
    /// </summary>
    private static readonly string[]
        SecretFallbackKeys =
            [SecretFieldName, "PrivateKey", "AccessKeySecret", "SecretAccessKey", "ClientSecret", "AccountKey", "Json", "ClientSecretKey", "ApiKey", "Password"];

    /// <summary>
    /// Exit codes: 2 when POSTGRESQL_URL is missing or blank; 1 for no arguments, an unknown
    /// command or any exception; 0 on success, including when a key already exists.
    /// </summary>
    private static async Task<int> Main(string[] args)
    {
        try
        {
            var connString = Environment.GetEnvironmentVariable("POSTGRESQL_URL");

            if (string.IsNullOrWhiteSpace(connString))
            {
                await Console.Error.WriteLineAsync("POSTGRESQL_URL env var is required");
                return 2;
            }

            var services = new ServiceCollection();
            services.AddSingleton<IKeyGenerator, KeyGenerator>();
            // Each context is built by a scoped factory from the same connection string, so
            // contexts resolved from the single scope below share one instance per type.
            services.AddScoped<CommonDbContext>(_ => new CommonDbContext(
                new DbContextOptionsBuilder<CommonDbContext>()
                    .UseNpgsql(connString).Options, new TenantProvider()));
            services.AddScoped<CrossTenantCommonDbContext>(_ => new CrossTenantCommonDbContext(
                new DbContextOptionsBuilder<CrossTenantCommonDbContext>()
                    .UseNpgsql(connString).Options));
            services.AddScoped<ISettingsRepository, SettingsRepository>();
            services.AddScoped<IManagedAesFactory, ManagedAesFactory>();
            services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();

            using var provider = services.BuildServiceProvider();
            using var scope = provider.CreateScope();

            // Only the password is cleared, through the builder, so the logged string keeps host,
            // database and user while the secret is not printed.
            var safeConnString = new NpgsqlConnectionStringBuilder(connString) { Password = null }.ToString();
            await Console.Out.WriteLineAsync($"Trying to connect using connString: {safeConnString}");

            // This raw connection is separate from the EF contexts. All rotation SQL runs on it,
            // so a single NpgsqlTransaction can cover every statement.
            await using var conn = new NpgsqlConnection(connString);
            await conn.OpenAsync();
            await Console.Out.WriteLineAsync("Connected successfully.");

            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync();
            // This must run before the repository is first queried, because both the create path
            // and the rotate path read the settings table.
            await EnsureSettingsTableExists(conn);
            
            var settingsRepo = scope.ServiceProvider.GetRequiredService<ISettingsRepository>();

            // Arguments are checked only after connecting and preparing the schema, so even a
            // usage error needs a reachable database.
            if (args.Length == 0)
            {
                await Console.Out.WriteLineAsync("Usage: dotnet jalridex.mdss.reencryption.cli.dll <create|rotate>");
                return 1;
            }

            // Trimmed and lower-cased, so " Rotate " selects the rotate case.
            var command = args[0].Trim().ToLowerInvariant();

            switch (command)
            {
                case "create":
                    // True only when a new key row was written; false when a key already existed.
                    var createdAt = await CreateEncryptionKeyIfMissing(settingsRepo);

                    await Console.Out.WriteLineAsync(createdAt
                        ? "Generated and stored encryption key."
                        : "Encryption key already exists.");

                    return 0;
                case "rotate":
                    // Rotation is skipped when a key is already stored, so it only runs against a
                    // database that has no key yet. A second run finds the key it wrote and exits
                    // with 0.
                    var keyExists = await IsEncryptionKeyInDb(settingsRepo);

                    if (keyExists)
                    {
                        await Console.Out.WriteLineAsync("Encryption key already exists");
                        return 0;
                    }

                    var keyGenerator = scope.ServiceProvider.GetRequiredService<IKeyGenerator>();
                    // The key exists only in memory until the transaction commits, so a failure
                    // before commit leaves no trace of it.
                    var newKey = keyGenerator.GenerateKey();

                    await using (var transaction = await conn.BeginTransactionAsync())
                    {
                        try
                        {
                            // re-encrypt secrets
                            await RotateAllEncryptedData(conn, scope.ServiceProvider, newKey, transaction);

                            // Same JSON shape as the create path: the key value plus a UTC
                            // creation time.
                            var serializedKeyJson = JsonSerializer.Serialize(
                                new EncryptionKeySql
                                {
                                    Value = newKey,
                                    CreatedAt = DateTime.UtcNow
                                });

                            await UpsertEncryptionKeyInTransaction(conn, transaction, serializedKeyJson);

                            // Runs after the key upsert, inside the same transaction, so the
                            // completion marker can never be committed without the new key.
                            await MarkEncryptionMigrationsAsCompleted(conn, transaction);

                            await transaction.CommitAsync();

                            await Console.Out.WriteLineAsync("Re-encryption completed successfully.");
                        }
                        catch (Exception ex)
                        {
                            // Rolls back every re-encrypted row, the key and the marker together,
                            // then rethrows to the outer handler, which prints the error and
                            // returns 1.
                            await transaction.RollbackAsync();
                            throw;
                        }
                    }

                    return 0;
                default:
                    await Console.Error.WriteLineAsync($"Unknown command '{command}'.");
                    return 1;
            }
        }
        catch (Exception ex)
        {
            await Console.Error.WriteLineAsync($"Fatal: {ex}");
            return 1;
        }
    }

    /// <summary>
    /// MULTI_TENANT_ENABLED counts as on only when it equals "true" in any letter case. When it is
    /// unset or holds anything else, the single-tenant check through GetEncryptionKey is used.
    /// </summary>
    private static async Task<bool> IsEncryptionKeyInDb(ISettingsRepository settingsRepo)
    {
        var multiTenantEnabled = Environment.GetEnvironmentVariable("MULTI_TENANT_ENABLED");

        if (multiTenantEnabled?.Equals("true", StringComparison.OrdinalIgnoreCase) ?? false)
        {
            return await settingsRepo.HasAnyEncryptionKey();
        }

        var encryptionKey = await settingsRepo.GetEncryptionKey();
        return encryptionKey != null;
    }

    /// <summary>
    /// Uses the repository rather than the raw connection and transaction. It returns false when a
    /// key exists, otherwise whatever AddNullEncryptionKey reports.
    /// </summary>
    private static async Task<bool> CreateEncryptionKeyIfMissing(ISettingsRepository settingsRepo)
    {
        var exists = await IsEncryptionKeyInDb(settingsRepo);

        if (exists)
        {
            await Console.Out.WriteLineAsync("Encryption key already exists");
            return false;
        }

        var keyGenerator = new KeyGenerator();
        var key = keyGenerator.GenerateKey();

        var serializedKeyJson = JsonSerializer.Serialize(
            new EncryptionKeySql
            {
                Value = key,
                CreatedAt = DateTime.UtcNow
            });

        return await settingsRepo.AddNullEncryptionKey(serializedKeyJson);
    }

    private static async Task EnsureSettingsTableExists(NpgsqlConnection conn)
    {
        // IF NOT EXISTS makes this safe to repeat, but it never alters an existing table. The
        // columns match what UpsertEncryptionKeyInTransaction writes; that method leaves
        // "TenantId" NULL.
        const string sql = """
                           CREATE TABLE IF NOT EXISTS settings (
                               "Id" text NOT NULL,
                               "Key" text NOT NULL,
                               "Value" jsonb NOT NULL,
                               "CreatedAt" timestamp with time zone NOT NULL,
                               "LastUpdated" timestamp with time zone NOT NULL,
                               "TenantId" text,
                               CONSTRAINT "PK_settings" PRIMARY KEY ("Id")
                           );
                           """;

        await using var command = new NpgsqlCommand(sql, conn);
        await command.ExecuteNonQueryAsync();
        await Console.Out.WriteLineAsync("Settings table verified/created.");
    }

    /// <summary>
    /// Tables are handled in a fixed order on one transaction: accounts, licenses, api_keys,
    /// tokens, smtp, then ssoconfigs. An exception in any step aborts the whole rotation.
    /// </summary>
    private static async Task RotateAllEncryptedData(
        NpgsqlConnection conn,
        IServiceProvider services,
        string newKey,
        NpgsqlTransaction transaction)
    {
        var aesService = services.GetRequiredService<IManagedAesFactory>();

        // The new cipher is built from the freshly generated key. The legacy cipher comes from the
        // factory's built-in key and is only used to decrypt existing values.
        var newAes = aesService.CreateManagedAes(newKey);
        var legacyAes = aesService.CreateManagedAesUsingObfuscatedKey();

        // A table that no program has created on this database (each program creates its own at start) holds no
        // secret to rotate, so it is skipped.
        if (await TableExists(conn, "accounts", transaction))
            await ReEncryptJsonSecretField(conn, legacyAes, newAes, transaction);

        if (await TableExists(conn, "licenses", transaction))
            await ReEncryptLicense(conn, newAes, transaction);

        if (await TableExists(conn, "api_keys", transaction))
            await ReEncryptSimpleColumn(conn, "api_keys", @"""Value""", legacyAes, newAes, transaction);
        // Tokens are removed instead of re-encrypted, so every stored token is gone after a
        // successful rotation.
        if (await TableExists(conn, "tokens", transaction))
            await DeleteAllTokens(conn, transaction);
        
        if (await TableExists(conn, "smtp", transaction))
            await ReEncryptSimpleColumn(conn, "smtp", @"""Password""", legacyAes, newAes, transaction);

        await ReEncryptSimpleColumn(conn, "ssoconfigs", @"""ClientSecret""", legacyAes, newAes, transaction);

        await ReEncryptSimpleColumn(conn,
            "ssoconfigs",
            @"""IdentityProviderCertificate""",
            legacyAes,
            newAes,
            transaction);
    }

    /// <summary>
    /// Here the stored LicenseContent is not decrypted with the legacy cipher first; the whole
    /// current value is encrypted under the new key as it stands.
    /// </summary>
    private static async Task ReEncryptLicense(
        NpgsqlConnection conn,
        IManagedAes newAes,
        NpgsqlTransaction transaction)
    {
        const string selectSql = """SELECT "Id", "LicenseContent" FROM licenses""";

        // Rows are buffered and the reader is closed before any UPDATE, because an Npgsql
        // connection runs only one command at a time.
        var items = new List<(string Id, string? EncryptedValue)>();

        await using (var selectCommand = new NpgsqlCommand(selectSql, conn) { Transaction = transaction })
        await using (var reader = await selectCommand.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                var id = reader.GetString(0);
                var encryptedValue = await reader.IsDBNullAsync(1) ? null : reader.GetString(1);
                items.Add((id, encryptedValue));
            }
        }
        
        foreach (var (id, encryptedLicense) in items)
        {
            // NULL, empty and whitespace-only values are left untouched.
            if (string.IsNullOrWhiteSpace(encryptedLicense))
            {
                continue;
            }

            var newEncrypted = newAes.EncryptUtf8ToBase64(encryptedLicense);

            const string updateSql = """UPDATE licenses SET "LicenseContent" = @v WHERE "Id" = @id""";

            await using var updateCommand = new NpgsqlCommand(updateSql, conn) { Transaction = transaction };
            updateCommand.Parameters.AddWithValue("v", newEncrypted);
            updateCommand.Parameters.AddWithValue("id", id);
            await updateCommand.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// The table and column are placed into the SQL text, while values go in as parameters. Callers
    /// pass column names already double-quoted (e.g. "Value"), since PostgreSQL folds unquoted
    /// identifiers to lower case; table api_keys with column "Value" gives SELECT "Id", "Value"
    /// FROM api_keys.
    /// </summary>
    private static async Task ReEncryptSimpleColumn(
        NpgsqlConnection conn,
        string table,
        string column,
        IManagedAes legacyAes,
        IManagedAes newAes,
        NpgsqlTransaction transaction)
    {
        var selectSql = $@"SELECT ""Id"", {column} FROM {table}";

        var items = new List<(string Id, string? EncryptedValue)>();

        await using (var selectCommand = new NpgsqlCommand(selectSql, conn) { Transaction = transaction })
        await using (var reader = await selectCommand.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                var id = reader.GetString(0);
                var encryptedValue = await reader.IsDBNullAsync(1) ? null : reader.GetString(1);
                items.Add((id, encryptedValue));
            }
        }

        foreach (var (id, encryptedValue) in items)
        {
            if (string.IsNullOrWhiteSpace(encryptedValue))
            {
                continue;
            }

            // A null result means the legacy decrypt failed or threw, and the row is left as it
            // was.
            var decrypted = TryDecrypt(encryptedValue, legacyAes);
            
            // A row whose value does not decrypt with the legacy cipher, such as plain text or a
            // value already under another key, keeps its old content.
            if (decrypted is null)
            {
                continue;
            }

            var newEncrypted = newAes.EncryptUtf8ToBase64(decrypted);

            var updateSql = $@"UPDATE {table} SET {column} = @v WHERE ""Id"" = @id";

            await using var updateCommand = new NpgsqlCommand(updateSql, conn) { Transaction = transaction };
            updateCommand.Parameters.AddWithValue("v", newEncrypted);
            updateCommand.Parameters.AddWithValue("id", id);

            await updateCommand.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// to_regclass returns NULL for a name that does not resolve through the search path, so the
    /// query yields false for a missing table instead of raising an error.
    /// </summary>
    private static async Task<bool> TableExists(NpgsqlConnection conn, string table, NpgsqlTransaction transaction)
    {
        await using var command = new NpgsqlCommand("SELECT to_regclass(@t) IS NOT NULL", conn) { Transaction = transaction };
        command.Parameters.AddWithValue("t", table);
        return (bool)(await command.ExecuteScalarAsync())!;
    }

    private static async Task DeleteAllTokens(NpgsqlConnection conn, NpgsqlTransaction transaction)
    {
        const string sql = "DELETE FROM tokens";
        
        await using var deleteCommand = new NpgsqlCommand(sql, conn) { Transaction = transaction };
        await deleteCommand.ExecuteNonQueryAsync();
    }
    
    /// <summary>
    /// Each accounts row tries, in order: decrypting the whole Credentials value, then treating it
    /// as a JSON object with nested encrypted fields. Only the first path that applies writes the
    /// row.
    /// </summary>
    private static async Task ReEncryptJsonSecretField(
        NpgsqlConnection conn,
        IManagedAes legacyAes,
        IManagedAes newAes,
        NpgsqlTransaction transaction)
    {
        const string accountsTable = "accounts";
        const string idColumn = @"""Id""";
        const string credentialsColumn = @"""Credentials""";

        var selectSql = $@"SELECT {idColumn}, {credentialsColumn} FROM {accountsTable}";

        var items = new List<(string Id, string? EncryptedCredentials)>();
        
        await using (var selectCommand = new NpgsqlCommand(selectSql, conn) { Transaction = transaction })
        await using (var reader = await selectCommand.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                var id = reader.GetString(0);
                var encryptedCredentials = await reader.IsDBNullAsync(1) ? null : reader.GetString(1);
                items.Add((id, encryptedCredentials));
            }
        }

        foreach (var (id, encryptedCredentials) in items)
        {
            if (string.IsNullOrWhiteSpace(encryptedCredentials))
            {
                continue;
            }

            // 060 stores the credentials encrypted whole (002's CredentialHelper); such a value is
            // re-encrypted whole.
            if (TryDecrypt(encryptedCredentials, legacyAes) is { } wholeCredentials)
            {
                await UpdateCredentials(id, newAes.EncryptUtf8ToBase64(wholeCredentials));
                continue;
            }

            // Text that is not valid JSON makes Parse throw, which ends the rotation and rolls it
            // back. Valid JSON that is not an object, such as an array, is skipped.
            if (JsonNode.Parse(encryptedCredentials) is not JsonObject node)
            {
                continue;
            }

            // Failsafe mechanism for the JSON secret field. In case both a "Secret" and a "JwtPrivateKeyPassword" exist
            // within the credentials, we should decrypt the JwtPrivateKeyPassword
            if (node["JwtPrivateKeyPassword"] is JsonValue privateKeyValue)
            {
                var privateKeyValueAsString = privateKeyValue.GetValue<string>();
                if (!string.IsNullOrWhiteSpace(privateKeyValueAsString) &&
                    TryDecrypt(privateKeyValueAsString, legacyAes) is { } decryptedPrivateKey)
                {
                    // The password is written back encrypted with the new key.
                    node["JwtPrivateKeyPassword"] = newAes.EncryptUtf8ToBase64(decryptedPrivateKey);
                }

                // Same as above but for the client secret.
                if (node["ClientSecret"] is JsonValue clientSecretValue)
                {
                    // This ClientSecret step is reached only when JwtPrivateKeyPassword is present
                    // as a JSON value. Otherwise ClientSecret can still be found below through the
                    // fallback list.
                    var clientSecretValueAsString = clientSecretValue.GetValue<string>();
                    if (!string.IsNullOrWhiteSpace(clientSecretValueAsString) &&
                        TryDecrypt(clientSecretValueAsString, legacyAes) is { } decryptedClientSecret)
                    {
                        node["ClientSecret"] = newAes.EncryptUtf8ToBase64(decryptedClientSecret);
                    }
                }
            }


            // Example: {"Password":"abc"} returns ("Password", "abc"). If "abc" decrypts,
            // "Password" is removed and the value is written back under "Secret", so the secret
            // field is renamed.
            var (foundSecretName, encryptedSecretValue) = TryGetSecretWithFallback(node);
            
            
            // No usable secret field means this row is not written.
            if (string.IsNullOrWhiteSpace(encryptedSecretValue))
            {
                continue;
            }

            var decrypted = TryDecrypt(encryptedSecretValue, legacyAes);

            if (decrypted is null)
            {
                continue;
            }

            // remove the foundSecretName if it is not what we're expecting
            if (!string.Equals(foundSecretName, SecretFieldName, StringComparison.Ordinal))
            {
                node.Remove(foundSecretName);
            }

            node[SecretFieldName] = newAes.EncryptUtf8ToBase64(decrypted);

            // This is the only write for the JSON path, so the edits to JwtPrivateKeyPassword or
            // ClientSecret above are saved only if execution gets here.
            await UpdateCredentials(id, node.ToJsonString());
        }

        // Local function that captures conn and transaction, so both update paths write inside the
        // rotation transaction.
        async Task UpdateCredentials(string id, string updatedJson)
        {
            var updateSql = $@"UPDATE {accountsTable} SET {credentialsColumn} = @v WHERE {idColumn} = @id";

            await using var updateCmd = new NpgsqlCommand(updateSql, conn) { Transaction = transaction };
            updateCmd.Parameters.AddWithValue("v", updatedJson);
            updateCmd.Parameters.AddWithValue("id", id);

            await updateCmd.ExecuteNonQueryAsync();
        }
    }

    private static async Task UpsertEncryptionKeyInTransaction(NpgsqlConnection conn, NpgsqlTransaction transaction,
        string serializedKeyJson)
    {
        const string sql = """SELECT "Id" FROM settings WHERE "Key" = @k LIMIT 1 FOR UPDATE""";

        await using var selectCommand = new NpgsqlCommand(sql, conn) { Transaction = transaction };
        selectCommand.Parameters.AddWithValue("k", "encryption_key");
        var id = await selectCommand.ExecuteScalarAsync() as string;

        if (id != null)
        {
            const string updateSql = """UPDATE settings SET "Value" = @v::jsonb, "LastUpdated" = NOW() WHERE "Id" = @id""";

            await using var updateCommand = new NpgsqlCommand(updateSql, conn) { Transaction = transaction };
            updateCommand.Parameters.AddWithValue("v", serializedKeyJson);
            updateCommand.Parameters.AddWithValue("id", id);
            await updateCommand.ExecuteNonQueryAsync();

            return;
        }

        const string insertSql =
            """INSERT INTO settings ("Id", "Key", "Value", "CreatedAt", "LastUpdated") VALUES (@id, @k, @v::jsonb, NOW(), NOW())""";

        await using var insertCommand = new NpgsqlCommand(insertSql, conn) { Transaction = transaction };
        insertCommand.Parameters.AddWithValue("id", Guid.CreateVersion7().ToString());
        insertCommand.Parameters.AddWithValue("k", "encryption_key");
        insertCommand.Parameters.AddWithValue("v", serializedKeyJson);
        await insertCommand.ExecuteNonQueryAsync();
    }
    
    /// <summary>
    /// Records a marker row in the migrations history so that the re-encryption counts as completed.
    /// </summary>
    private static async Task MarkEncryptionMigrationsAsCompleted(NpgsqlConnection conn, NpgsqlTransaction transaction)
    {
        // The existence check makes the marker insert happen at most once, so repeated runs add no
        // duplicate history row. ExecuteScalarAsync returns null when no row matches.
        const string checkSql = """SELECT 1 FROM "__EFMigrationsHistory" WHERE "MigrationId" = @id""";
        await using var checkCommand = new NpgsqlCommand(checkSql, conn) { Transaction = transaction };
        checkCommand.Parameters.AddWithValue("id", "Z_ReencryptionCli_Completed");

        var exists = await checkCommand.ExecuteScalarAsync();

        if (exists == null)
        {
            const string insertSql =
                """INSERT INTO "__EFMigrationsHistory" ("MigrationId", "ProductVersion") VALUES (@id, @version)""";
            await using var insertCommand = new NpgsqlCommand(insertSql, conn) { Transaction = transaction };
            insertCommand.Parameters.AddWithValue("id", "Z_ReencryptionCli_Completed");
            insertCommand.Parameters.AddWithValue("version", "9.0.1");
            await insertCommand.ExecuteNonQueryAsync();
            await Console.Out.WriteLineAsync("Marked re-encryption CLI as completed (migration: 'Z_ReencryptionCli_Completed').");
        }
    }

    /// <summary>
    /// Returns ("", null) when no listed field holds a non-blank value; callers check the value
    /// before using the name. GetValue&lt;string&gt; throws if a listed field holds a non-string
    /// JSON value.
    /// </summary>
    private static (string secretName, string? encryptedSecretValue) TryGetSecretWithFallback(JsonObject node)
    {
        foreach (var fallback in SecretFallbackKeys)
        {
            if (node[fallback] is null)
            {
                continue;
            }

            var encrypted = node[fallback]!.GetValue<string>();
            if (!string.IsNullOrWhiteSpace(encrypted))
            {
                return (fallback, encrypted);
            }
        }

        return ("", null);
    }

    /// <summary>
    /// Any exception from decryption, and a null cipher, both turn into null, so callers treat
    /// "cannot decrypt" as "leave as is". The value! assumes callers have already rejected null or
    /// blank input.
    /// </summary>
    private static string? TryDecrypt(string? value, IManagedAes? aes)
    {
        if (aes is null)
        {
            return null;
        }

        try
        {
            return aes.DecryptUtf8FromBase64(value!);
        }
        catch
        {
            return null;
        }
    }
}
