/*
 * Integration tests for daily scan statistics on a throwaway PostgreSQL database, plus a check of
 * the statistics lock against Redis. InitializeAsync creates the database over the server
 * connection, points a data source at it and has FilesDbContext create the schema. DisposeAsync
 * drops it WITH (FORCE) so that lingering connections can't block the drop. Every context and
 * repository is scoped to one tenant through TenantOf. The tests cover summing stored rows per
 * scan, building and refreshing rows from file projections, and releasing the generation lock
 * after a cancelled run.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using Microsoft.EntityFrameworkCore;
using Moq;
using Npgsql;
using StackExchange.Redis;
using Xunit;

namespace jalridex.mdcs.statistics.Tests;

/// <summary>
/// A fresh database on the local PostgreSQL (POSTGRESQL_URL, else the .ci/env.sh default) with 028's schema; dropped at the end.
/// </summary>
public sealed class StatisticsTests : IAsyncLifetime
{
    private const string Tenant = "stats-tenant";
    /// <summary>
    /// A fixed UTC midnight, so that rows and projections fall on whole days.
    /// </summary>
    private static readonly DateTime Day = new(2024, 5, 6, 0, 0, 0, DateTimeKind.Utc);
    private readonly string _server = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
                                      ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres";
    /// <summary>
    /// xUnit builds one instance per test, and each instance gets its own GUID-suffixed database,
    /// so every test starts from an empty schema.
    /// </summary>
    private readonly string _database = "mdss_stats_test_" + Guid.NewGuid().ToString("N");
    private NpgsqlDataSource _dataSource = null!;

    public async Task InitializeAsync()
    {
        // This runs over the connection string as given, which names another database, because the
        // new database can't be connected to before it exists.
        await AdminAsync($"CREATE DATABASE \"{_database}\"");
        _dataSource = NpgsqlDataSource.Create(new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ToString());
        await using var db = Files();
        await db.Database.EnsureSchemaAsync();
    }

    public async Task DisposeAsync()
    {
        // The data source is disposed first so that its pooled connections close; FORCE then ends
        // any that remain.
        await _dataSource.DisposeAsync();
        await AdminAsync($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
    }

    [Fact]
    public async Task ScansStatistics_SumEachScansDailyRows_AndGiveZerosToScansWithoutRows()
    {
        await using var db = Files();
        var repository = new DailyScanStatsRepository(db, TenantOf());
        await repository.Add([Row("scan-a", Day, allowed: 3, blocked: 1, total: 4), Row("scan-a", Day.AddDays(1), allowed: 2, blocked: 5, total: 7),
            Row("scan-b", Day, allowed: 9, blocked: 0, total: 9)]);

        // scan-none has no rows and scan-b isn't asked for, so exactly two entries come back. For
        // scan-a, allowed is 3+2=5, blocked is 1+5=6 and total is 4+7=11. Each row's PdfFilesCount
        // of 1 sums to 2.
        var results = (await new ReportManager(repository).GetScansStatisticsResults(["scan-a", "scan-none"])).ToDictionary(r => r.Id!);

        Assert.Equal((5L, 6L, 11L, 2L), (results["scan-a"].AllowedFilesCount, results["scan-a"].BlockedFilesCount, results["scan-a"].TotalFilesCount, results["scan-a"].ScanFilesDistribution!.PdfFilesCount!.Value));
        Assert.Equal((0L, 0L, 0L), (results["scan-none"].AllowedFilesCount, results["scan-none"].BlockedFilesCount, results["scan-none"].TotalFilesCount));
        Assert.Equal(2, results.Count);
    }

    [Fact]
    public async Task CreateScanStats_WritesOneRowPerScanDay_KeepsFinishedDays_AndRebuildsThemWhenAsked()
    {
        var fileRepository = new Mock<IFileRepository>();
        var projections = 0;
        // Each projection call takes the next counter value as its total, so the totals show which
        // call built a row, and projections counts the calls.
        fileRepository.Setup(r => r.GetDailyScanStatsProjection("scan-c", It.IsAny<DateTime>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync((string scanId, DateTime day, CancellationToken _) => Projection(scanId, day, ++projections));
        // The scan runs from 20:00 on Day to 03:00 the next day, so it spans two calendar days and
        // should get two rows.
        var scan = new ScanDto { Id = "scan-c", TenantId = Tenant, StartTime = Day.AddHours(20), StopTime = Day.AddDays(1).AddHours(3), ScanningState = ScanningState.Completed };

        // One context for every run, as the job dispatcher's single statistics generator holds it.
        await using var db = Files();
        var repository = new DailyScanStatsRepository(db, TenantOf());
        // Each run uses a fresh ScanStatsManager over the same repository, then reads the rows
        // back ordered by date so the assertions compare the days in order.
        async Task<List<DailyScanStats>> Run(bool refresh)
        {
            await new ScanStatsManager(fileRepository.Object, repository).CreateScanStats(scan, refresh);
            return [.. (await repository.GetAllByScanId("scan-c")).OrderBy(r => r.Date)];
        }

        // On the first run no rows exist yet, so both days are projected and get totals 1 and 2.
        var first = await Run(refresh: false);
        Assert.Equal([Day, Day.AddDays(1)], first.Select(r => r.Date));
        Assert.Equal([1L, 2L], first.Select(r => r.TotalFilesCount!.Value));

        // With refresh false and the scan completed, the existing rows are kept: there are no
        // further projection calls and the row ids stay the same.
        var kept = await Run(refresh: false);
        Assert.Equal(2, projections);
        Assert.Equal(first.Select(r => r.Id), kept.Select(r => r.Id));

        // With refresh true both days are rebuilt, which calls the projection twice more, so the
        // totals become 3 and 4.
        var refreshed = await Run(refresh: true);
        Assert.Equal(4, projections);
        Assert.Equal([3L, 4L], refreshed.Select(r => r.TotalFilesCount!.Value));
    }

    [Fact]
    public async Task StatisticsGeneration_CancelledWhileRunning_ReleasesItsLock()
    {
        var running = new CancellationTokenSource();
        var manager = new Mock<IScanStatsManager>();
        // The manager's work cancels the very token the generator was given, so cancellation lands
        // while a run is in progress.
        manager.Setup(m => m.CreateScanStats(It.IsAny<ScanDto>(), It.IsAny<bool>(), It.IsAny<CancellationToken>()))
            .Returns(() => running.CancelAsync());
        await using var redis = await ConnectionMultiplexer.ConnectAsync(CacheServerSettings.GetCacheConnectionString());
        var generator = new StatisticsGenerator(manager.Object, Mock.Of<ITraceService>(),
            new CacheServiceFactory(new CacheWrapper(redis), new CacheServiceRetryPolicy()));
        var scan = new ScanDto { Id = Guid.NewGuid().ToString("N"), TenantId = Tenant };

        // This run still reports true even though its token was cancelled during the work.
        Assert.True(await generator.GenerateStatistics(scan, running.Token));
        // A new source is needed because the first one is already cancelled. The count of three
        // invocations below shows that both later runs reached the manager after the cancelled
        // one.
        running = new CancellationTokenSource();
        await generator.GenerateStatisticsOnDemand(scan, cancellationToken: running.Token);

        Assert.True(await generator.GenerateStatistics(scan));
        Assert.Equal(3, manager.Invocations.Count);
    }

    private static DailyScanStats Row(string scanId, DateTime day, long allowed, long blocked, long total) => new()
    {
        Id = Guid.NewGuid().ToString(), Date = day, ScanId = scanId, TenantId = Tenant, PdfFilesCount = 1,
        ScanResultProcessInfoAllowedFilesCount = allowed, ScanResultProcessInfoBlockedFilesCount = blocked, TotalFilesCount = total,
    };

    /// <summary>
    /// Only ScanId, DateUnix and TotalFilesCount vary, and every other count is zero. DateUnix is
    /// the UTC day in seconds since the Unix epoch.
    /// </summary>
    private static DailyScanStatsProjection Projection(string scanId, DateTime day, long total) => new()
    {
        ScanId = scanId, DateUnix = new DateTimeOffset(day).ToUnixTimeSeconds(), TotalFilesCount = total,
        ScanFilesDistribution = ScanFilesDistribution.Empty,
        ScanResultProcessInfoProcessedFilesCountProjection = 0, ScanResultProcessInfoProcessedFilesSizeProjection = 0,
        ScanResultProcessInfoAllowedFilesCountProjection = 0, ScanResultProcessInfoAllowedFilesSizeProjection = 0,
        ScanResultProcessInfoBlockedFilesCountProjection = 0, ScanResultProcessInfoBlockedFilesSizeProjection = 0,
        ScanResultProcessInfoInfectedFilesCountProjection = 0, ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection = 0,
        ScanResultProcessInfoFilesWithSensitiveDataCountProjection = 0, ScanResultFileScanInfoFilesBlockedBySandboxCountProjection = 0,
        ProcessingStateCanceledCountProjection = 0, ProcessingStateCanceledSizeProjection = 0, SkippedFilesCount = 0, ScannedFilesCount = 0,
        TotalFilesSize = 0, ProcessingStateInProgressFilesCount = 0, ProcessingStateInProgressFilesSize = 0, ProcessingStateFailedCount = 0,
        ProcessingStateFailedSize = 0, FailedRemediationFilesCount = 0, SanitizedFilesCount = 0, FailedSanitizedFilesCount = 0, RemediatedFilesCount = 0,
    };

    /// <summary>
    /// Each call makes a new context on the shared data source, bound to the test tenant.
    /// </summary>
    private FilesDbContext Files() => new(new DbContextOptionsBuilder<FilesDbContext>().UseNpgsql(_dataSource).Options, TenantOf());

    private static ITenantProvider TenantOf()
    {
        var provider = new TenantProvider();
        provider.SetTenantId(Tenant);
        return provider;
    }

    /// <summary>
    /// Opens a separate connection for each statement, using the server connection string as given
    /// rather than the test database.
    /// </summary>
    private async Task AdminAsync(string sql)
    {
        await using var connection = new NpgsqlConnection(_server);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}
