/*
 * Tests repository rules on one PostgreSQL database shared through the collection fixture. It
 * covers tenant isolation of encryption keys, and file paging with search, sorting and keyset
 * iteration. It also covers daily scan statistics, settings shared across tenants, cleanup of old
 * actions, orphaned identities and empty partitions, and event recovery when a store fails. Tests
 * never clear tables; they keep their data apart by tenant id and fresh GUID ids. The helpers at
 * the end each open a context for one tenant, add through a repository and assert that the add
 * succeeded.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdss.database.common.Tests;

/// <summary>
/// DatabaseCollection supplies the single DatabaseFixture whose database every test here writes to.
/// </summary>
[Collection(nameof(DatabaseCollection))]
public sealed class DatabaseRuleTests(DatabaseFixture fx)
{
    /// <summary>
    /// UTC midnight, so hour offsets from Day stay on the same date. It is also the day the
    /// statistics are built for.
    /// </summary>
    private static readonly DateTime Day = new(2024, 3, 14, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task EncryptionKey_IsSeenOnlyByItsTenant_WhileTheCrossTenantContextSeesEveryTenant()
    {
        // The tenant-a context is disposed here, so the later read for tenant a goes through a new
        // context.
        await using (var tenantA = fx.Common("tenant-a"))
            Assert.True(await new SettingsRepository(tenantA, fx.CrossTenant()).AddEncryptionKey("\"key-a\""));

        await using var cross = fx.CrossTenant();
        await using var tenantB = fx.Common("tenant-b");
        var repositoryB = new SettingsRepository(tenantB, cross);
        // Tenant b has no key of its own, yet HasAnyEncryptionKey answers across tenants and finds
        // tenant a's key.
        Assert.Null(await repositoryB.GetEncryptionKey());
        Assert.True(await repositoryB.HasAnyEncryptionKey());

        await using var tenantAAgain = fx.Common("tenant-a");
        var stored = await new SettingsRepository(tenantAAgain, cross).GetEncryptionKey();
        // The stored key carries its owner's tenant id and a creation time that the test never
        // set.
        Assert.Equal("tenant-a", stored!.TenantId);
        Assert.NotNull(stored.CreatedAt);
    }

    [Fact]
    public async Task FilePage_EscapesLikeWildcards_AndSortsFilesWithoutResultLast()
    {
        const string tenant = "files-t";
        var scanId = NewId();
        var identity = await AddIdentityAsync(tenant);
        // Both results belong to one identity. The files differ only by name, result, state and
        // discovery minute.
        var blocked = await AddResultAsync(tenant, identity, ResultI.Blocked);
        var allowed = await AddResultAsync(tenant, identity, ResultI.Allowed);
        await AddFilesAsync(tenant,
            NewFile(scanId, identity, "a_b.txt", Day, ProcessingState.Available, blocked, minute: 1),
            NewFile(scanId, identity, "axb.txt", Day, ProcessingState.Available, allowed, minute: 2),
            NewFile(scanId, identity, "none.txt", Day, ProcessingState.InProgress, minute: 3));

        async Task<string[]> Page(CustomFileFilter filter, FileSortOption[] sortBy, SortingOrder[] order)
        {
            await using var db = fx.Files(tenant);
            var repository = new FileRepository(db, null!, null!, DatabaseFixture.Tenant(tenant));
            var page = await repository.GetAllPagedFilteredAndSorted(new FileEnumerationFilter(0, 10, filter, new CustomFileSort(sortBy, order)));
            return page.Select(f => f.Name).ToArray();
        }

        // The underscore in the search must match literally. Read as a LIKE wildcard it would
        // match any one character and return axb.txt too.
        Assert.Equal(["a_b.txt"], await Page(new CustomFileFilter { ScanIdFilter = [scanId], SearchFilter = "a_b" }, [], []));
        // Ascending by result puts the allowed file before the blocked one, and the file with no
        // result last.
        Assert.Equal(["axb.txt", "a_b.txt", "none.txt"],
            await Page(new CustomFileFilter { ScanIdFilter = [scanId] }, [FileSortOption.Result], [SortingOrder.Asc]));
        // All files share the scan id, so the tie is broken by result descending: blocked, then
        // allowed, with the file without a result still last.
        Assert.Equal(["a_b.txt", "axb.txt", "none.txt"],
            await Page(new CustomFileFilter { ScanIdFilter = [scanId] }, [FileSortOption.ScanId, FileSortOption.Result], [SortingOrder.Asc, SortingOrder.Desc]));
        // The same scan id read as another tenant returns no rows.
        Assert.Empty(await PageOfOtherTenant());

        async Task<File[]> PageOfOtherTenant()
        {
            await using var db = fx.Files("someone-else");
            return await db.Files.Where(f => f.ScanId == scanId).ToArrayAsync();
        }
    }

    [Fact]
    public async Task DailyProjection_CountsTheDaysCompletedAndFailedFilesByStateCategoryAndVerdict()
    {
        const string tenant = "stats-t";
        var scanId = NewId();
        var identity = await AddIdentityAsync(tenant);
        // Only this result is blocked, with a non-zero all-scan code and a malicious sandbox
        // verdict.
        var blocked = await AddResultAsync(tenant, identity, ResultI.Blocked, scanAllResultI: 1, SandboxVerdict.Malicious);
        var allowed = await AddResultAsync(tenant, identity, ResultI.Allowed);
        // Two files completed on Day, and one failed on Day with the minimum completion time. The
        // last completed two hours before Day and must not be counted.
        await AddFilesAsync(tenant,
            NewFile(scanId, identity, "scanned.pdf", Day.AddHours(10.5), ProcessingState.Available, blocked, FileTypeCategory.Pdf, size: 100),
            NewFile(scanId, identity, "skipped.txt", Day.AddHours(11.25), ProcessingState.Available, allowed, FileTypeCategory.Text, skipped: true, size: 20),
            NewFile(scanId, identity, "failed.bin", DateTimeHelper.MinValueUtc, ProcessingState.Failed, size: 5, failed: Day.AddHours(12.75)),
            NewFile(scanId, identity, "yesterday.pdf", Day.AddHours(-2), ProcessingState.Available, allowed, FileTypeCategory.Pdf));

        // The helper resolves its context through a scope factory, so a provider registering this
        // tenant's Files context is built here.
        var services = new ServiceCollection().AddScoped(_ => fx.Files(tenant)).BuildServiceProvider();
        var projection = await new DailyScanStatsProjectionHelper(services.GetRequiredService<IServiceScopeFactory>(), DatabaseFixture.Tenant(tenant))
            .BuildProjection(scanId, Day);

        Assert.Equal(Day, projection.Date);
        // Totals cover only the two files completed on Day: 100 + 20 = 120 bytes. The failed file
        // and the earlier one are left out.
        Assert.Equal((2L, 120L), (projection.TotalFilesCount, projection.TotalFilesSize));
        // skipped.txt counts as skipped rather than scanned, so each count is 1.
        Assert.Equal((1L, 1L), (projection.ScannedFilesCount, projection.SkippedFilesCount));
        Assert.Equal((1L, 1L, 0L), (projection.ScanFilesDistribution.PdfFilesCount!.Value, projection.ScanFilesDistribution.TextFilesCount!.Value, projection.ScanFilesDistribution.OtherFilesCount!.Value));
        // Blocked and allowed are split by result: the 100-byte PDF is blocked, and the 20-byte
        // skipped text file is allowed.
        Assert.Equal((1L, 100L), (projection.ScanResultProcessInfoBlockedFilesCountProjection, projection.ScanResultProcessInfoBlockedFilesSizeProjection));
        Assert.Equal((1L, 20L), (projection.ScanResultProcessInfoAllowedFilesCountProjection, projection.ScanResultProcessInfoAllowedFilesSizeProjection));
        Assert.Equal((1L, 1L), (projection.ScanResultProcessInfoInfectedFilesCountProjection, projection.ScanResultFileScanInfoFilesBlockedBySandboxCountProjection));
        // The failed file is counted by its failure time with its 5 bytes, even though its
        // completion time is the minimum value.
        Assert.Equal((1L, 5L), (projection.ProcessingStateFailedCount, projection.ProcessingStateFailedSize));
    }

    [Fact]
    public async Task DailyProjection_CountsAFileStampedOnAnHourBoundaryOnce()
    {
        const string tenant = "boundary-t";
        var scanId = NewId();
        var identity = await AddIdentityAsync(tenant);
        var allowed = await AddResultAsync(tenant, identity, ResultI.Allowed);
        // Both stamps fall exactly on a whole hour after Day, and each file must still be counted
        // once, not twice.
        await AddFilesAsync(tenant,
            NewFile(scanId, identity, "on-the-hour.txt", Day.AddHours(1), ProcessingState.Available, allowed, FileTypeCategory.Text, size: 10),
            NewFile(scanId, identity, "failed-on-the-hour.bin", DateTimeHelper.MinValueUtc, ProcessingState.Failed, size: 5, failed: Day.AddHours(2)));

        var services = new ServiceCollection().AddScoped(_ => fx.Files(tenant)).BuildServiceProvider();
        var projection = await new DailyScanStatsProjectionHelper(services.GetRequiredService<IServiceScopeFactory>(), DatabaseFixture.Tenant(tenant))
            .BuildProjection(scanId, Day);

        Assert.Equal((1L, 10L), (projection.TotalFilesCount, projection.TotalFilesSize));
        Assert.Equal((1L, 1L), (projection.ScanResultProcessInfoAllowedFilesCountProjection, projection.ScanFilesDistribution.TextFilesCount!.Value));
        Assert.Equal((1L, 5L), (projection.ProcessingStateFailedCount, projection.ProcessingStateFailedSize));
    }

    [Fact]
    public async Task FileIteration_ReturnsFilesSharingADiscoveryTimeAcrossPages_AndUploadProgressAt100IsKept()
    {
        const string tenant = "keyset-t";
        var scanId = NewId();
        var identity = await AddIdentityAsync(tenant);
        // All three files share one discovery time, so paging cannot move from page to page by
        // that time alone.
        var files = new[] { "same-1.txt", "same-2.txt", "same-3.txt" }.Select(name => NewFile(scanId, identity, name, Day, ProcessingState.Available)).ToArray();
        files[0].ProgressUpload = 100;
        await AddFilesAsync(tenant, files);

        await using var db = fx.Files(tenant);
        var repository = new FileRepository(db, null!, null!, DatabaseFixture.Tenant(tenant));
        var seen = new List<string>();
        // A page size of 2 over three files forces a second page that begins inside the group of
        // equal times.
        await foreach (var page in repository.GetPaginatedFilesIteration(new FileEnumerationFilter(0, 2, new CustomFileFilter { ScanIdFilter = [scanId] }, new CustomFileSort([], []))))
            seen.AddRange(page.Select(f => f.Name));
        // Order() makes the check independent of the order in which pages return files.
        Assert.Equal(["same-1.txt", "same-2.txt", "same-3.txt"], seen.Order());

        // The stored progress is already 100, so an update to 50 must leave it at 100.
        await repository.UpdateProgressUploadIfLessThan100(files[0].Id, 50);
        // AsNoTracking reads the row from the database rather than an entity this context may
        // still be tracking.
        Assert.Equal(100, (await db.Files.AsNoTracking().SingleAsync(f => f.Id == files[0].Id)).ProgressUpload);
    }

    [Fact]
    public async Task TelemetryConfig_SavedByTwoTenants_IsOneSharedSetting()
    {
        // Tenant a saves false, then tenant b saves true. Tenant a must read true, which shows
        // both write one shared setting.
        static TelemetryConfig Config(bool enabled) => new() { IsEnabled = enabled, AutoInstrumentation = false, OptelCollectors = [] };
        await using (var tenantA = fx.Common("telemetry-a"))
        await using (var crossA = fx.CrossTenant())
            await new SettingsRepository(tenantA, crossA).UpdateTelemetryConfig(Config(false));
        await using (var tenantB = fx.Common("telemetry-b"))
        await using (var crossB = fx.CrossTenant())
            await new SettingsRepository(tenantB, crossB).UpdateTelemetryConfig(Config(true));

        await using var tenantAAgain = fx.Common("telemetry-a");
        await using var cross = fx.CrossTenant();
        Assert.True((await new SettingsRepository(tenantAAgain, cross).GetTelemetryConfig()).IsEnabled);
    }

    [Fact]
    public async Task OldActionCleanup_DeletesOnlyTheCurrentTenantsOldActions_AndOrphanCleanupKeepsIdentitiesWithFiles()
    {
        var identityA = await AddIdentityAsync("actions-a");
        var identityB = await AddIdentityAsync("actions-b");
        // Each tenant gets one action before the cutoff, and tenant a also gets one dated now,
        // after it.
        await AddActionAsync("actions-a", identityA, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        await AddActionAsync("actions-a", identityA, DateTime.UtcNow);
        await AddActionAsync("actions-b", identityB, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        // Only identity a has a file, and that is what keeps it through the orphan cleanup.
        await AddFilesAsync("actions-a", NewFile(NewId(), identityA, "kept.txt", Day, ProcessingState.Available));

        await using (var db = fx.Files("actions-a"))
            Assert.Equal(1, await new ObjectIdentityActionRepository(db, DatabaseFixture.Tenant("actions-a"))
                .DeleteOldObjectIdentityActions(new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

        await using (var db = fx.Files("actions-b"))
        {
            // Tenant b's old action survived tenant a's cleanup.
            Assert.Single(await new ObjectIdentityActionRepository(db, DatabaseFixture.Tenant("actions-b")).GetAllByObjectIdentityId(identityB.Id));
            // At least one, since identities without files left by other tests in this database
            // may be removed as well.
            Assert.True(await new ObjectIdentityRepository(db, DatabaseFixture.Tenant("actions-b")).DeleteOrphanedObjectIdentities() >= 1);
            // Identity b had no file, so the orphan cleanup removed it.
            Assert.Null(await db.ObjectIdentity.FirstOrDefaultAsync(o => o.Id == identityB.Id));
        }

        await using (var db = fx.Files("actions-a"))
            Assert.NotNull(await db.ObjectIdentity.FirstOrDefaultAsync(o => o.Id == identityA.Id));
    }

    [Fact]
    public async Task PartitionCleanup_DropsEmptyEndedMonths_AndKeepsFilledAndStartPartitions()
    {
        var now = DateTime.UtcNow;
        // Start of the current month in UTC. With the cutoff two months ahead, this month's
        // partition counts as ended.
        var thisMonth = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var identity = await AddIdentityAsync("partitions-t");
        // Fills next month's partition, so of the two only this month's empty one can be dropped.
        await AddFilesAsync("partitions-t", NewFile(NewId(), identity, "next-month.txt", thisMonth.AddMonths(1).AddDays(1), ProcessingState.Available));

        await using var db = fx.Files("partitions-t");
        var dropped = await new FileRepository(db, null!, null!, DatabaseFixture.Tenant("partitions-t")).DropEmptyOldPartitions(thisMonth.AddMonths(2));

        Assert.Equal(1, dropped);
        // The LIKE pattern escapes the underscore, so it lists only relations whose names start
        // with files_.
        var partitions = await db.Database.SqlQueryRaw<string>("SELECT relname AS \"Value\" FROM pg_class WHERE relname LIKE 'files\\_%'").ToListAsync();
        Assert.DoesNotContain($"files_{thisMonth:yyyy_MM}", partitions);
        Assert.Contains($"files_{thisMonth.AddMonths(1):yyyy_MM}", partitions);
        // The start partition is kept whatever the cutoff.
        Assert.Contains(DatabaseSchema.FilesStartPartition, partitions);
    }

    [Fact]
    public async Task ReEncryptionAcknowledgment_WhoseStoreFails_KeepsTheOriginalEvent()
    {
        const string tenant = "ack-t";
        var id = NewId();
        // The original event is stored first. The acknowledgment then runs with a repository whose
        // Add always throws.
        await using (var db = fx.Common(tenant))
            Assert.True(await new EventsRepository(db, DatabaseFixture.Tenant(tenant)).Add(new MdssEvent { Id = id, EventName = "Command", Properties = "{}", TenantId = tenant }));

        // FailingAdd wraps the real repository, so reads and deletes still reach the database
        // while only the store fails.
        var services = new ServiceCollection().AddScoped(_ => fx.Common(tenant))
            .AddScoped<IEventsRepository>(sp => new FailingAdd(new EventsRepository(sp.GetRequiredService<CommonDbContext>(), DatabaseFixture.Tenant(tenant))))
            .BuildServiceProvider();
        using (var scope = services.CreateScope())
            await EncryptionEventRecoveryHelper.SendDataReEncryptionAcknowledgment(scope,
                new SendDataReEncryptionAcknowledgmentOptions { EventId = id, SagaId = "saga", TenantId = tenant, IsSuccess = true, ServiceName = "svc" },
                () => new Acknowledgment { TenantId = tenant }, (_, _) => Task.CompletedTask);

        await using var check = fx.Common(tenant);
        // The original event must still be readable after the failed store.
        Assert.Equal("Command", (await new EventsRepository(check, DatabaseFixture.Tenant(tenant)).GetById(id))?.EventName);
    }

    /// <summary>
    /// A message type for the acknowledgment factory, which sets only the tenant id.
    /// </summary>
    private sealed class Acknowledgment : jalridex.mdss.eventbus.common.EventBusInternalMessage;

    /// <summary>The store fails after the delete went through, as a dropped connection would.</summary>
    private sealed class FailingAdd(IEventsRepository inner) : IEventsRepository
    {
        public Task<IEnumerable<MdssEvent>> GetAll(CancellationToken cancellationToken = default) => inner.GetAll(cancellationToken);
        public Task<IEnumerable<MdssEvent>> GetByEventName(string eventName, CancellationToken cancellationToken = default) => inner.GetByEventName(eventName, cancellationToken);
        /// <summary>
        /// Only Add throws. Every other member passes straight through to the wrapped repository.
        /// </summary>
        public Task<bool> Add(MdssEvent eventSql, CancellationToken cancellationToken = default) => throw new TimeoutException();
        public Task<bool> AddRange(IEnumerable<MdssEvent> eventSqls, CancellationToken cancellationToken = default) => inner.AddRange(eventSqls, cancellationToken);
        public Task<MdssEvent> GetById(string id, CancellationToken cancellationToken = default) => inner.GetById(id, cancellationToken);
        public Task<bool> Delete(string id, CancellationToken cancellationToken = default) => inner.Delete(id, cancellationToken);
    }

    private static string NewId() => Guid.NewGuid().ToString();

    /// <summary>
    /// Each identity gets a fresh id and a hash built from it, so identities from different tests
    /// never share a hash.
    /// </summary>
    private async Task<ObjectIdentity> AddIdentityAsync(string tenant)
    {
        var id = NewId();
        var identity = new ObjectIdentity
        {
            Id = id, StorageId = "storage", LastModifiedTime = Day, StorageObjectHash = "h", Path = "/" + id,
            ProcessingType = ProcessingType.OnDemand, Type = ObjectIdentityType.Original, ObjectIdentityHash = "hash-" + id
        };
        await using var db = fx.Files(tenant);
        Assert.True(await new ObjectIdentityRepository(db, DatabaseFixture.Tenant(tenant)).Add(identity));
        return identity;
    }

    private async Task<string> AddResultAsync(string tenant, ObjectIdentity identity, ResultI result, short scanAllResultI = 0, SandboxVerdict? sandbox = null)
    {
        await using var db = fx.Files(tenant);
        // A scan result needs an engines-information row. The call returns the hash of the empty
        // engine list for this tenant, adding the row only when none exists yet.
        var engines = await new CoreEnginesInformationRepository(db, DatabaseFixture.Tenant(tenant))
            .AddIfNotExists(new CoreEnginesInformation { CoreEnginesHash = Array.Empty<CoreEngine>().GetHash(tenant) });
        var id = NewId();
        Assert.True(await new CoreScanResultRepository(db, DatabaseFixture.Tenant(tenant)).Add(new CoreScanResult
        {
            Id = id, CoreScanResult = "{}", ResultI = result, ScanAllResultI = scanAllResultI, SandboxVerdict = sandbox,
            CoreEnginesHash = engines, ObjectIdentityId = identity.Id, ObjectIdentityHash = identity.ObjectIdentityHash
        }));
        return id;
    }

    private async Task AddActionAsync(string tenant, ObjectIdentity identity, DateTime date)
    {
        await using var db = fx.Files(tenant);
        Assert.True(await new ObjectIdentityActionRepository(db, DatabaseFixture.Tenant(tenant)).Add(new ObjectIdentityAction
        {
            Id = NewId(), ObjectIdentityId = identity.Id, ObjectIdentityHash = identity.ObjectIdentityHash, ActionCategory = ObjectAction.Scan, Date = date
        }));
    }

    /// <summary>
    /// Each call opens one context for the tenant and adds the files one at a time through AddFile.
    /// </summary>
    private async Task AddFilesAsync(string tenant, params File[] files)
    {
        await using var db = fx.Files(tenant);
        var repository = new FileRepository(db, null!, null!, DatabaseFixture.Tenant(tenant));
        foreach (var file in files)
            await repository.AddFile(file);
    }

    /// <summary>
    /// Builds a file with defaults: size 1, discovery at Day plus the given minute, creation on
    /// Day, and no failure time unless one is given.
    /// </summary>
    private static File NewFile(string scanId, ObjectIdentity identity, string name, DateTime scanCompleted, ProcessingState state,
        string? scanResultId = null, FileTypeCategory? category = null, bool skipped = false, long size = 1, DateTime? failed = null, int minute = 0) => new()
    {
        Id = NewId(), ScanId = scanId, StorageId = "storage", Name = name, Path = "/" + name, Hash = "h", ObjectStorageMetadata = "{}",
        Size = size, LastModified = Day, StorageLocation = "location", PathForDisplay = name, ObjectIdentityId = identity.Id,
        ObjectIdentityHash = identity.ObjectIdentityHash, ScanResultId = scanResultId, ProgressUpload = 0, ProgressScan = 0,
        ProcessingState = state, Created = Day, DiscoveryStarted = Day.AddMinutes(minute), DiscoveryStartedDaySec = 0,
        ScanCompletedTime = scanCompleted, ProcessingFailedTime = failed, FileTypeCategory = category, SkippedScan = skipped
    };
}
