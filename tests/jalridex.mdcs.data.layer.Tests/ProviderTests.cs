/*
 * Integration tests for the data providers built by ProviderFactory against the shared Mongo
 * server. Every id is a fresh ObjectId, and each test scopes its queries by a new scan, storage or
 * user tag. This keeps data left by other tests in the same database out of the counts. NewFile
 * and NewScan build minimal documents: a file gets a scan result only when a verdict text is
 * given, and a scan stops one minute after it starts.
 */
using jalridex.mdcs.models;
using MongoDB.Bson;
using Xunit;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.data.layer.Tests;

[Collection(nameof(MongoFixture))]
public sealed class ProviderTests(MongoFixture fixture)
{
    private readonly ProviderFactory _factory = new(fixture.Database, new GenericProviderRetryPolicy());
    private static string NewId() => ObjectId.GenerateNewId().ToString();

    private static File NewFile(string scanId, ProcessingState state, long size = 1, string? result = null) => new()
    {
        Id = NewId(), ScanId = scanId, Size = size, ProcessingState = state,
        ScanResult = result == null ? null : new CoreScanResult { ProcessInfo = new ProcessInfo { Result = result } }
    };

    private static Scan NewScan(string storageId, DateTime start, ScanType type = ScanType.Instant,
        ScanningState state = ScanningState.Completed, string name = "scan") => new()
    {
        Id = NewId(), StorageId = storageId, StartTime = start, StopTime = start.AddMinutes(1),
        ScanType = type, ScanningState = state, Name = name
    };

    [Fact]
    public async Task RetryPages_YieldEveryFailedFileBelowThreeRetries_WhileTheCallerResetsThem()
    {
        var files = _factory.FileProvider;
        var scanId = NewId();
        // Each of the five files is marked failed once, and the first file twice more, giving it
        // three retries; that takes it out of the retry listing.
        var failed = Enumerable.Range(0, 5).Select(_ => NewFile(scanId, ProcessingState.InProgress)).ToList();
        foreach (var file in failed)
            await files.AddFile(file);
        foreach (var file in failed)
            await files.Update(file.Id, FileUpdateDefinitions.FileProcessingFailedUpdateDefinitions(DateTime.UtcNow));
        for (var i = 0; i < 2; i++)
            await files.Update(failed[0].Id, FileUpdateDefinitions.FileProcessingFailedUpdateDefinitions(DateTime.UtcNow));

        var seen = new List<string>();
        // Four files qualify and pages hold two. The loop moves each file it sees back to
        // InProgress while paging, and the query still has to hand over all four rather than skip
        // some as the matching set shrinks.
        await foreach (var page in files.GetAllPaginatedForRetry(scanId, ProcessingState.Failed, pageSize: 2))
            foreach (var file in page)
            {
                seen.Add(file.Id);
                await files.Update(file.Id, FileUpdateDefinitions.ProcessingStateUpdateDefinition(ProcessingState.InProgress));
            }

        Assert.Equal(failed.Skip(1).Select(f => f.Id).OrderBy(id => id), seen.OrderBy(id => id));
        // A retry count of 3 after three failure updates shows that each update adds one.
        Assert.Equal(3, (await files.GetById(failed[0].Id)).FileProcessingDetails.ProcessingRetryCount);
    }

    [Fact]
    public async Task ScanSequence_FindsNearestEarlierAndLaterScanOfTheSameStorage()
    {
        var storageId = NewId();
        var t = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Instant scans of one storage sit at hours 0, 1 and 3, with a NewFiles scan at hour 2 and
        // another storage's scan at hour 2. With only instant and scheduled types allowed, the
        // neighbours of hour 1 are hours 0 and 3, and both hour-2 scans are skipped.
        var scans = new[] { NewScan(storageId, t), NewScan(storageId, t.AddHours(1)), NewScan(storageId, t.AddHours(3)),
            NewScan(storageId, t.AddHours(2), ScanType.NewFiles), NewScan(NewId(), t.AddHours(2)) };
        foreach (var scan in scans)
            await _factory.ScanProvider.Add(scan);

        var filter = new ScanSequenceFilter([ScanTypeFilter.Instant, ScanTypeFilter.Scheduled], []);
        var result = await _factory.ScanProvider.GetScanSequence(scans[1], filter);

        Assert.Equal(scans[0].Id, result.PreviousScanId);
        Assert.Equal(scans[2].Id, result.NextScanId);
    }

    [Fact]
    public async Task ScanScheduleUpdate_ChangesOnlyTheScheduleItNames()
    {
        var storages = _factory.StorageProvider;
        var storage = new BoxStorage { Id = NewId(), ScanConfig = new ScanConfig() };
        await storages.AddStorage(storage);
        var first = new ScanSchedule { Id = NewId(), Name = "a" };
        var second = new ScanSchedule { Id = NewId(), Name = "b" };
        await storages.AddScanSchedule(first, storage.Id);
        await storages.AddScanSchedule(second, storage.Id);
        var next = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Only the second schedule gets a next scan time; the first keeps the default DateTime.
        await storages.UpdateScanSchedule(second, storage.Id, ScanScheduleUpdateDefinitions.ScanScheduleNextScanTime(next));

        var schedules = (await storages.GetById(storage.Id)).ScanConfig.ScanSchedules;
        Assert.Equal([default, next], schedules.Select(s => s.NextScanTime));
    }

    [Fact]
    public async Task ScansReport_PagesNewestFirstByName_AndCountsTheWholeMatch()
    {
        var storageId = NewId();
        var t = new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc);
        // Nightly.0 to Nightly.4 start at hours 0 to 4, and Nightly-x at hour 9. Searching for
        // "nightly." matches regardless of case and treats the dot literally, so Nightly-x stays
        // out and five scans match.
        var scans = Enumerable.Range(0, 5).Select(i => NewScan(storageId, t.AddHours(i), name: $"Nightly.{i}")).ToList();
        scans.Add(NewScan(storageId, t.AddHours(9), name: "Nightly-x"));
        foreach (var scan in scans)
            await _factory.ScanProvider.Add(scan);

        // Newest first gives hours 4, 3, 2, 1, 0, and the expected page is hours 3 and 2, which is
        // one skipped and two taken; the count ignores paging and reports all five.
        var report = new ScansReportFilter(storageId, "nightly.", [], [ScanStateFilter.Completed], null, null,
            SortDirectionFilter.Descending, 1, 2);

        Assert.Equal(new[] { scans[3].Id, scans[2].Id }, (await _factory.ScanProvider.GetScansReport(report)).Select(s => s.Id));
        Assert.Equal(5, await _factory.ScanProvider.CountScansReport(report));
    }

    [Fact]
    public async Task ScanCacheCompute_TotalsFilesByProcessingStateAndVerdict()
    {
        var scanId = NewId();
        // This scan has two available files (10 and 20 bytes, one Allowed and one Blocked), one
        // failed file (5) and one in progress (7), for totals of 4 files and 42 bytes. The fifth
        // file belongs to another scan and must not count.
        foreach (var file in new[] { NewFile(scanId, ProcessingState.Available, 10, "Allowed"), NewFile(scanId, ProcessingState.Available, 20, "Blocked"),
                     NewFile(scanId, ProcessingState.Failed, 5), NewFile(scanId, ProcessingState.InProgress, 7), NewFile(NewId(), ProcessingState.Available, 99, "Allowed") })
            await _factory.FileProvider.AddFile(file);

        var cache = await _factory.ScanCacheProvider.Compute(scanId);

        Assert.NotNull(cache);
        Assert.Equal(scanId, cache.ScanId);
        Assert.Equal((4, 42), (cache.TotalFilesCount, cache.TotalFilesSize));
        Assert.Equal((2, 30), (cache.ProcessingStateAvailableCount, cache.ProcessingStateAvailableSize));
        Assert.Equal((1, 5), (cache.ProcessingStateFailedCount, cache.ProcessingStateFailedSize));
        Assert.Equal((1, 1, 2), (cache.ScanResultProcessInfoAllowedFilesCount, cache.ScanResultProcessInfoBlockedFilesCount, cache.ScanResultProcessInfoProcessedFilesCount));
        // A scan with no files gives null rather than a cache full of zeros.
        Assert.Null(await _factory.ScanCacheProvider.Compute(NewId()));
    }

    [Fact]
    public async Task ScanCacheManager_StoresCachesOnlyForFinishedInstantOrScheduledScans()
    {
        var manager = new ScanCacheManager(_factory.ScanCacheProvider, _factory.ScanProvider);
        var instant = NewScan(NewId(), DateTime.UtcNow);
        var realTime = NewScan(NewId(), DateTime.UtcNow, ScanType.NewFiles);
        foreach (var scan in new[] { instant, realTime })
        {
            await _factory.ScanProvider.Add(scan);
            await _factory.FileProvider.AddFile(NewFile(scan.Id, ProcessingState.Available, 3));
        }

        // Setting the same instant scan twice succeeds both times yet leaves a single cache
        // document; the NewFiles scan is refused and gets no cache.
        Assert.True(await manager.Set(instant));
        Assert.True(await manager.Set(instant));
        Assert.False(await manager.Set(realTime));

        Assert.Equal(1, await fixture.Database.CountByFilter(MongoDB.Driver.Builders<ScanCache>.Filter.Eq(c => c.ScanId, instant.Id), "scan_caches"));
        Assert.Null(await _factory.ScanCacheProvider.GetByScanId(realTime.Id));
        // Of three ids, only the instant scan has a stored cache, and GetAll returns two entries.
        Assert.Equal(2, (await manager.GetAll([instant.Id, realTime.Id, NewId()])).Count());
    }

    [Fact]
    public async Task ActiveUsers_LeaveOutNotActivatedUsers_AndSearchLiterally()
    {
        var users = _factory.UserProvider;
        var tag = NewId();
        // All three users carry one tag: a. is an Administrator, b has no dot and is a
        // ReadOnlyAdministrator, and c. has role None. Counting ".tag" finds only a., because c.
        // is not active and the dot is matched literally; a wildcard dot would also match b.
        await users.Add(new User { UserName = $"a.{tag}", Email = "a@x", Role = UserRole.Administrator });
        await users.Add(new User { UserName = $"b{tag}", FullName = "B", Role = UserRole.ReadOnlyAdministrator });
        await users.Add(new User { UserName = $"c.{tag}", Role = UserRole.None });

        Assert.Equal(1, await users.CountActiveUsers($".{tag}"));
        // Of the two active users matching the tag, arguments 1 and 5 return only b, and a lookup
        // by user name ignores case.
        Assert.Equal(new[] { $"b{tag}" }, (await users.GetAllActivePagedBySearchTerm(1, 5, tag)).Select(u => u.UserName));
        Assert.NotNull(await users.GetByUserName($"A.{tag.ToUpperInvariant()}"));
    }
}
