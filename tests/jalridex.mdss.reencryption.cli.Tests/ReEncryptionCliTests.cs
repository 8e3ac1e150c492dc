using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace jalridex.mdss.reencryption.cli.Tests;

internal static class PassPhrase
{
    [ModuleInitializer]
    internal static void Ensure()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "reencryption-cli-tests");
    }
}

/// <summary>
/// Runs the CLI's Main against a fresh database on the local PostgreSQL (POSTGRESQL_URL, else the
/// .ci/env.sh default), dropped at the end.
/// </summary>
public sealed class ReEncryptionCliTests : IAsyncLifetime
{
    private readonly string _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
                                      ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres";
    /// <summary>
    /// The N format gives 32 hex digits without hyphens, so each test instance gets its own
    /// database name.
    /// </summary>
    private readonly string _database = "reencryption_test_" + Guid.NewGuid().ToString("N");
    private string _connectionString = null!;
    private readonly ManagedAesFactory _aes = new();

    public async Task InitializeAsync()
    {
        await ExecuteAsync(_server, $"CREATE DATABASE \"{_database}\"");
        // Same server settings, with only the database switched to the new one.
        _connectionString = new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString();
    }

    public async Task DisposeAsync() => await ExecuteAsync(_server, $"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");

    [Fact]
    public async Task Rotate_ReEncryptsLegacySecretsWithANewStoredKey()
    {
        await using (var db = new CommonDbContext(new DbContextOptionsBuilder<CommonDbContext>().UseNpgsql(_connectionString).Options, new TenantProvider()))
            await db.Database.EnsureSchemaAsync();
        var legacy = _aes.CreateManagedAesUsingObfuscatedKey();
        // The $$ raw string keeps single braces as literal JSON while double braces interpolate;
        // a1 holds a JSON object with an encrypted ClientSecret and a3 three encrypted fields, and
        // api_keys and tokens each get one row.
        await ExecuteAsync(_connectionString, $$"""
            CREATE TABLE accounts ("Id" text PRIMARY KEY, "Credentials" text);
            CREATE TABLE licenses ("Id" text PRIMARY KEY, "LicenseContent" text);
            CREATE TABLE api_keys ("Id" text PRIMARY KEY, "Value" text);
            CREATE TABLE tokens ("Id" text PRIMARY KEY);
            CREATE TABLE smtp ("Id" text PRIMARY KEY, "Password" text);
            INSERT INTO accounts VALUES ('a1', '{"Id":"x","ClientSecret":"{{legacy.EncryptUtf8ToBase64("account-secret")}}"}');
            INSERT INTO accounts VALUES ('a2', '{{legacy.EncryptUtf8ToBase64("{\"Secret\":\"whole\"}")}}');
            INSERT INTO accounts VALUES ('a3', '{"Secret":"{{legacy.EncryptUtf8ToBase64("secret")}}","JwtPrivateKeyPassword":"{{legacy.EncryptUtf8ToBase64("key-password")}}","ClientSecret":"{{legacy.EncryptUtf8ToBase64("client-secret")}}"}');
            INSERT INTO api_keys VALUES ('k1', '{{legacy.EncryptUtf8ToBase64("api-key")}}');
            INSERT INTO tokens VALUES ('t1');
            """);

        // rotate must exit with 0 and leave a new key in settings, which StoredKeyAsync reads back
        // below.
        Assert.Equal(0, await RunAsync("rotate"));

        var newAes = _aes.CreateManagedAes(await StoredKeyAsync());
        var apiKey = await ScalarAsync("""SELECT "Value" FROM api_keys""");
        var credentials = JsonDocument.Parse(await ScalarAsync("""SELECT "Credentials" FROM accounts WHERE "Id" = 'a1'""")).RootElement;
        // 060's accounts: the credentials encrypted whole.
        Assert.Equal("{\"Secret\":\"whole\"}", newAes.DecryptUtf8FromBase64(await ScalarAsync("""SELECT "Credentials" FROM accounts WHERE "Id" = 'a2'""")));
        Assert.Equal("api-key", newAes.DecryptUtf8FromBase64(apiKey));
        // The old key must no longer give back the plaintext; TryDecrypt turns a decryption
        // failure into null so the comparison still runs.
        Assert.NotEqual("api-key", TryDecrypt(legacy, apiKey));
        Assert.Equal("account-secret", newAes.DecryptUtf8FromBase64(credentials.GetProperty("Secret").GetString()!));
        // a1's ClientSecret comes back under Secret, and no ClientSecret property is left.
        Assert.False(credentials.TryGetProperty("ClientSecret", out _));
        // Secrets beside the main one stay encrypted, under the new key.
        var jwtCredentials = JsonDocument.Parse(await ScalarAsync("""SELECT "Credentials" FROM accounts WHERE "Id" = 'a3'""")).RootElement;
        Assert.Equal(("key-password", "client-secret"), (newAes.DecryptUtf8FromBase64(jwtCredentials.GetProperty("JwtPrivateKeyPassword").GetString()!),
            newAes.DecryptUtf8FromBase64(jwtCredentials.GetProperty("ClientSecret").GetString()!)));
        // rotate empties tokens.
        Assert.Equal("0", await ScalarAsync("SELECT count(*)::text FROM tokens"));
        // A completion marker row is written into the EF migrations history.
        Assert.Equal("1", await ScalarAsync("""SELECT count(*)::text FROM "__EFMigrationsHistory" WHERE "MigrationId" = 'Z_ReencryptionCli_Completed'"""));
    }

    [Fact]
    public async Task Rotate_OnADatabaseWithoutTheOtherProgramsTables_ReEncryptsWhatIsThere()
    {
        // Only the SSO configurations (the 028 context every program ensures) hold a secret here.
        await using (var db = new CommonDbContext(new DbContextOptionsBuilder<CommonDbContext>().UseNpgsql(_connectionString).Options, new TenantProvider()))
            await db.Database.EnsureSchemaAsync();
        await ExecuteAsync(_connectionString, $$"""
            INSERT INTO ssoconfigs ("Id", "IsEnabled", "SsoType", "SsoProvider", "BaseUrl", "ClientId", "ClientSecret", "Authority", "IdentityProviderCertificate",
                "IdentityProviderIssuer", "LoginUrl", "LogoutUrl", "AdministratorRoleName", "ReadonlyRoleName", "CreatedAt", "LastUpdated")
            VALUES ('s1', false, 0, 0, '', '', '{{_aes.CreateManagedAesUsingObfuscatedKey().EncryptUtf8ToBase64("sso-secret")}}', '', '', '', '', '', 'a', 'r', now(), now());
            """);

        // rotate must still exit with 0 although the accounts, licenses, api_keys, tokens and smtp
        // tables do not exist here.
        Assert.Equal(0, await RunAsync("rotate"));

        var newAes = _aes.CreateManagedAes(await StoredKeyAsync());
        Assert.Equal("sso-secret", newAes.DecryptUtf8FromBase64(await ScalarAsync("""SELECT "ClientSecret" FROM ssoconfigs""")));
    }

    [Fact]
    public async Task Create_StoresAKeyOnce()
    {
        Assert.Equal(0, await RunAsync("create"));
        var key = await StoredKeyAsync();

        // A second create must succeed without replacing the first key, and settings keeps a
        // single row.
        Assert.Equal(0, await RunAsync("create"));

        Assert.Equal(key, await StoredKeyAsync());
        Assert.Equal("1", await ScalarAsync("SELECT count(*)::text FROM settings"));
    }

    private async Task<int> RunAsync(string command)
    {
        var previous = Environment.GetEnvironmentVariable("POSTGRESQL_URL");
        Environment.SetEnvironmentVariable("POSTGRESQL_URL", _connectionString);
        try
        {
            // Main is reached through the assembly's entry point and given the command as its
            // string[] args; an async Main returns Task<int>, which is awaited, and a synchronous
            // one an int.
            var result = Assembly.Load("jalridex.mdss.reencryption.cli").EntryPoint!.Invoke(null, [new[] { command }]);
            return result is Task<int> task ? await task : (int)result!;
        }
        finally
        {
            Environment.SetEnvironmentVariable("POSTGRESQL_URL", previous);
        }
    }

    /// <summary>
    /// The settings value is JSON, cast to text, and its Value property holds the key.
    /// </summary>
    private async Task<string> StoredKeyAsync() =>
        JsonDocument.Parse(await ScalarAsync("""SELECT "Value"::text FROM settings WHERE "Key" = 'encryption_key'""")).RootElement.GetProperty("Value").GetString()!;

    private static string? TryDecrypt(IManagedAes aes, string value)
    {
        try { return aes.DecryptUtf8FromBase64(value); }
        catch { return null; }
    }

    private async Task<string> ScalarAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(_connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        // The cast expects the query to return one non-null text value.
        return (string)(await command.ExecuteScalarAsync())!;
    }

    private static async Task ExecuteAsync(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}
