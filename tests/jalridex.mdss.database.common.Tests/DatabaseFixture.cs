using System.Runtime.CompilerServices;
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace jalridex.mdss.database.common.Tests;

internal static class MultiTenantMode
{
    /// <summary>
    /// The flag is read once per process, so it is set before any test touches the code.
    /// </summary>
    [ModuleInitializer]
    internal static void Enable() => Environment.SetEnvironmentVariable("MULTI_TENANT_ENABLED", "true");
}

/// <summary>
/// A fresh database on the local PostgreSQL (POSTGRESQL_URL, else the .ci/env.sh default), with the
/// schema made by DatabaseSchema and the data source made by DataSourceBuilder; dropped at the end.
/// </summary>
public sealed class DatabaseFixture : IAsyncLifetime
{
    private readonly string _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
                                      ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres";
    private readonly string _database = "mdss_test_" + Guid.NewGuid().ToString("N");
    private NpgsqlDataSource _dataSource = null!;

    public async Task InitializeAsync()
    {
        await AdminAsync($"CREATE DATABASE \"{_database}\"");
        var connectionString = new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString();
        var previous = Environment.GetEnvironmentVariable("POSTGRESQL_URL");
        Environment.SetEnvironmentVariable("POSTGRESQL_URL", connectionString);
        _dataSource = DataSourceBuilder.BuildContextDataSource(1, 5);
        Environment.SetEnvironmentVariable("POSTGRESQL_URL", previous);

        await using var files = Files("setup");
        await files.Database.EnsureSchemaAsync();
        await using var common = Common("setup");
        await common.Database.EnsureSchemaAsync();
        // Same tables as CommonDbContext: all exist, so nothing is created twice.
        await using var crossTenant = CrossTenant();
        await crossTenant.Database.EnsureSchemaAsync();
    }

    public async Task DisposeAsync()
    {
        await _dataSource.DisposeAsync();
        await AdminAsync($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    public static ITenantProvider Tenant(string tenantId)
    {
        var provider = new TenantProvider();
        provider.SetTenantId(tenantId);
        return provider;
    }

    public FilesDbContext Files(string tenantId) =>
        new(new DbContextOptionsBuilder<FilesDbContext>().UseNpgsql(_dataSource).Options, Tenant(tenantId));

    public CommonDbContext Common(string tenantId) =>
        new(new DbContextOptionsBuilder<CommonDbContext>().UseNpgsql(_dataSource).Options, Tenant(tenantId));

    public CrossTenantCommonDbContext CrossTenant() =>
        new(new DbContextOptionsBuilder<CrossTenantCommonDbContext>().UseNpgsql(_dataSource).Options);

    private async Task AdminAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(_server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}

[CollectionDefinition(nameof(DatabaseCollection))]
public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture>;
