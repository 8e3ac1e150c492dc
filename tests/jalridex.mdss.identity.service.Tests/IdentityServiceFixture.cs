using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Npgsql;

namespace jalridex.mdss.identity.service.Tests;

/// <summary>
/// The identity service as its Main builds it (RegisterServices on a connected bus), on a fresh database of the
/// local PostgreSQL and the local RabbitMQ (.ci/servers.sh); the web host is built but not run.
/// </summary>
public sealed class IdentityServiceFixture : IAsyncLifetime
{
    private readonly string _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
                                      ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres";
    private readonly string _database = "mdss_identity_test_" + Guid.NewGuid().ToString("N");
    private readonly EventBusFactory _bus = new();
    private WebApplication _app = null!;

    public IServiceProvider Services => _app.Services;

    public async Task InitializeAsync()
    {
        await AdminAsync($"CREATE DATABASE \"{_database}\"");
        Environment.SetEnvironmentVariable("POSTGRESQL_URL", new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString());
        Environment.SetEnvironmentVariable("AppSettings__Secret", Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + "-identity-tests-secret");
        Environment.SetEnvironmentVariable("MDSS_AES_PASSPHRASE", Environment.GetEnvironmentVariable("MDSS_AES_PASSPHRASE") ?? "identity-tests-pass-phrase");
        await _bus.CreateEventBus(new EventBusConfig("RABBITMQ_IDENTITY_PREFETCH_COUNT"));
        _app = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory })
            .RegisterServices(_bus).Build();
        using var scope = _app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync();
        await scope.ServiceProvider.GetRequiredService<IdentityDbContext>().Database.EnsureSchemaAsync();
    }

    public async Task DisposeAsync()
    {
        // The host (whose EventBusService disposes the bus) is left to the process end: 041 exits the process
        // when its channels close.
        NpgsqlConnection.ClearAllPools();
        await AdminAsync($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    private async Task AdminAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(_server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}

[CollectionDefinition(nameof(IdentityCollection))]
public sealed class IdentityCollection : ICollectionFixture<IdentityServiceFixture>;
