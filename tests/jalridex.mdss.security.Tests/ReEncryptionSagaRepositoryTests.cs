using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace jalridex.mdss.security.Tests;

/// <summary>
/// A fresh database on the local PostgreSQL (POSTGRESQL_URL, else the .ci/env.sh default), dropped
/// at the end.
/// </summary>
public sealed class SagaDatabase : IAsyncLifetime
{
    private readonly string _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
                                      ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres";
    private readonly string _database = "security_test_" + Guid.NewGuid().ToString("N");
    private NpgsqlDataSource _dataSource = null!;

    public async Task InitializeAsync()
    {
        await AdminAsync($"CREATE DATABASE \"{_database}\"");
        var builder = new NpgsqlDataSourceBuilder(new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString());
        builder.EnableDynamicJson();
        _dataSource = builder.Build();
        await using var db = Context();
        await db.Database.EnsureSchemaAsync();
    }

    public async Task DisposeAsync()
    {
        await _dataSource.DisposeAsync();
        await AdminAsync($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    public CommonDbContext Context() =>
        new(new DbContextOptionsBuilder<CommonDbContext>().UseNpgsql(_dataSource).Options, new TenantProvider());

    private async Task AdminAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(_server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}

public sealed class ReEncryptionSagaRepositoryTests(SagaDatabase database) : IClassFixture<SagaDatabase>
{
    [Fact]
    public async Task OnlySagasStillInProgressSinceBeforeTheCutoffAreStuck()
    {
        var cutoff = DateTime.UtcNow.AddHours(-1);
        await using (var db = database.Context())
        {
            var repository = new ReEncryptionSagaRepository(db);
            await repository.Add(Saga("stuck", ReEncryptionSagaStatus.InProgress, cutoff.AddMinutes(-5)));
            await repository.Add(Saga("running", ReEncryptionSagaStatus.InProgress, cutoff.AddMinutes(5)));
            await repository.Add(Saga("failed", ReEncryptionSagaStatus.Failed, cutoff.AddMinutes(-5)));
        }

        await using var fresh = database.Context();
        var sagas = new ReEncryptionSagaRepository(fresh);

        Assert.Equal(["stuck"], (await sagas.GetStuckSagas(cutoff)).Select(s => s.Id));
        Assert.True(await sagas.AnyReEncryptionInProgress(CancellationToken.None));
    }

    private static ReEncryptionSaga Saga(string id, ReEncryptionSagaStatus status, DateTime startTime) =>
        new() { Id = id, Status = status, StartTime = startTime };
}
