/*
 * Unit tests for discovery helpers: folder batching, event and batch creation, cache keys, the
 * cancellation registry, path normalization, object filters, finished-state mapping and queue
 * throttling. A module initializer sets the throttle and empty-object environment variables before
 * any test reads them. The throttle tests mock ICacheHashService with Moq to feed queue depths in
 * sequence.
 */
using System.Runtime.CompilerServices;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using Moq;
using Xunit;

namespace jalridex.mdss.discovery.Tests;

internal static class TestEnvironment
{
    // EnvironmentVariable reads these once, so they are set before any test touches it.
    [ModuleInitializer]
    internal static void Init()
    {
        // A 1 ms delay keeps the throttle wait loop fast in tests.
        Environment.SetEnvironmentVariable("DISCOVERY_THROTTLER_DELAY_MILLISECONDS", "1");
        // With three retries, the retry test expects four calls in all.
        Environment.SetEnvironmentVariable("DISCOVERY_THROTTLER_MAX_RETRY_ATTEMPTS", "3");
        // Empty objects are skipped, which the size-zero filter case in PathAndFilterTests depends
        // on.
        Environment.SetEnvironmentVariable("DISCOVERY_SERVICE_IGNORE_EMPTY_OBJECTS", "true");
    }
}

public class FolderBatchingTests
{
    /// <summary>
    /// Passing null leaves ExecutionId unset, which tests the missing-id path.
    /// </summary>
    private static ScanMessage Scan(string? executionId = "e1") =>
        new() { Id = "s1", ExecutionId = executionId, ScanConfig = new ScanConfigMessage() };

    private static DiscoveryRequestFinishedInformation Finished(string folder) =>
        new() { CurrentFolderDetails = folder, SubFolders = [], Errors = [] };

    /// <summary>
    /// The batch count is folders divided by 1000, rounded up: 1000 gives 1, 1001 gives 2, 2500
    /// gives 3, and 0 gives 0.
    /// </summary>
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1000, 1)]
    [InlineData(1001, 2)]
    [InlineData(2500, 3)]
    public void Batches_round_up_per_thousand_folders(int folders, int batches) =>
        Assert.Equal(batches, StorageDiscoveryAlgorithmHelper.GetNumberOfBatches(folders));

    [Fact]
    public void Batch_info_replaces_only_the_subfolders()
    {
        var original = new DiscoveryRequestFinishedInformation
        {
            CurrentFolderDetails = "a/", SubFolders = ["x"], Errors = ["err"], Depth = 4,
            DiscoveryRequestFinishedState = DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted, EmptyFolderOrRoot = false
        };

        var batch = StorageDiscoveryAlgorithmHelper.CreateBatchInfo(original, ["b/", "c/"]);

        Assert.Equal(["b/", "c/"], batch.SubFolders);
        Assert.Equal(("a/", 4, false, DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted),
            (batch.CurrentFolderDetails, batch.Depth, batch.EmptyFolderOrRoot, batch.DiscoveryRequestFinishedState));
        // Errors is the same list instance as the original's, not a copy, so a change to one shows
        // in the other.
        Assert.Same(original.Errors, batch.Errors);
    }

    [Fact]
    public void One_directory_event_per_folder_with_empty_execution_id_when_missing()
    {
        // Each folder becomes one event carrying DirectoryDiscoveryInformation, and the scan's
        // missing execution id becomes an empty string.
        var events = StorageDiscoveryAlgorithmHelper.CreateDiscoveryEvents(Scan(null), ["a/", "b/"],
            MessagePriority.High, StorageProtocolType.AwsSdk, "t1", "p1");

        Assert.Equal(2, events.Count);
        var info = Assert.IsType<DirectoryDiscoveryInformation>(events[1].DiscoveryInformation);
        Assert.Equal(("b/", "", DiscoveryMode.Directory, "p1"), (info.DirectoryDetails, info.ScanExecutionId, info.DiscoveryMode, info.ScanPartition));
        Assert.All(events, e => Assert.Equal(("s1", MessagePriority.High, "t1"), (e.ScanId, e.MessagePriority, e.TenantId)));
    }

    [Fact]
    public void Root_folder_gets_fixed_key_and_other_folders_an_md5_of_their_path()
    {
        // A whitespace folder counts as the root and gets a fixed "RootFolder" key. Any other
        // folder gets "HashFolder-" followed by a hex digest, and both keys end with the suffix
        // passed last.
        var (section, rootKey) = StorageDiscoveryAlgorithmHelper.GetCacheSectionAndKey(Scan(), Finished(" "), "Count");
        var (_, folderKey) = StorageDiscoveryAlgorithmHelper.GetCacheSectionAndKey(Scan(), Finished("abc"), "Count");

        // The section is "Scan-{id}-ExecutionId-{executionId}", and each key extends it.
        Assert.Equal("Scan-s1-ExecutionId-e1", section);
        Assert.Equal("Scan-s1-ExecutionId-e1-RootFolder-Count", rootKey);
        Assert.Equal("Scan-s1-ExecutionId-e1-HashFolder-900150983cd24fb0d6963f7d28e17f72-Count", folderKey);
    }
}

public class CancellationEventHandlerTests
{
    [Fact]
    public void Removing_by_scan_prefix_cancels_only_that_scans_sources()
    {
        var handler = new CancellationEventHandler();
        var a1 = handler.RegisterCancellationToken(Guid.NewGuid(), "scanA");
        var a2 = handler.RegisterCancellationToken(Guid.NewGuid(), "scanA");
        var b = handler.RegisterCancellationToken(Guid.NewGuid(), "scanB");

        // Removing by the prefix "scanA-" cancels both scanA sources but not scanB's, so registry
        // keys begin with the scan id and a dash.
        handler.RemoveAllCtFromCancellationMap("scanA-", shouldCancelCts: true);

        Assert.True(a1.IsCancellationRequested && a2.IsCancellationRequested);
        Assert.False(b.IsCancellationRequested);
    }

    [Fact]
    public void Callers_token_cancels_the_registered_source_and_removal_without_cancel_does_not()
    {
        var handler = new CancellationEventHandler();
        using var caller = new CancellationTokenSource();
        // When a caller's token is passed, cancelling that token also cancels the returned one.
        var linked = handler.RegisterCancellationToken(Guid.NewGuid(), "s", caller.Token);
        var eventId = Guid.NewGuid();
        var dropped = handler.RegisterCancellationToken(eventId, "s");

        caller.Cancel();
        // With shouldCancelCts false the entry is only removed, and its token stays uncancelled.
        handler.RemoveCtFromCancellationMap("s", eventId, shouldCancelCts: false);

        Assert.True(linked.IsCancellationRequested);
        Assert.False(dropped.IsCancellationRequested);
    }
}

public class PathAndFilterTests
{
    /// <summary>
    /// Expected rules: AwsSdk drops the leading slash and adds a trailing one; BoxSdk drops the
    /// trailing slash; Sftp keeps the leading slash and adds a trailing one; Smb drops the leading
    /// double backslash and ends with a backslash.
    /// </summary>
    [Theory]
    [InlineData(StorageProtocolType.AwsSdk, "/a/b", "a/b/")]
    [InlineData(StorageProtocolType.BoxSdk, "a/b/", "a/b")]
    [InlineData(StorageProtocolType.Sftp, "/share/x", "/share/x/")]
    [InlineData(StorageProtocolType.Smb, "\\\\srv\\s/", "srv\\s\\")]
    public void Folder_paths_follow_the_protocols_separator_rule(StorageProtocolType protocol, string path, string expected) =>
        Assert.Equal((true, expected), new StoragePathNormalizeService().Normalize(path, protocol));

    [Fact]
    public void Blank_path_or_unmapped_protocol_is_not_normalized()
    {
        var service = new StoragePathNormalizeService();
        // The test looks up a protocol that Normalize rejects instead of naming one, and First
        // throws if every protocol is mapped. A failed call returns the input path unchanged.
        var unmapped = Enum.GetValues<StorageProtocolType>().First(p => !service.Normalize("a", p).success);

        Assert.Equal((false, "a"), service.Normalize("a", unmapped));
        Assert.False(service.Normalize(" ", StorageProtocolType.AwsSdk).success);
    }

    /// <summary>
    /// The same modified date is used for both date arguments.
    /// </summary>
    private static ObjectInformation Obj(long size, DateTime modified) =>
        new("s1", "f", "p/f", "h", size, "{}", modified, modified);

    [Fact]
    public void Size_lower_bound_is_inclusive_upper_exclusive_dates_exclusive_and_empty_files_skipped()
    {
        var day = new DateTime(2024, 1, 10, 0, 0, 0, DateTimeKind.Utc);
        var filters = new FiltersDto { MinimumSize = 10, MaximumSize = 100, MinimumDateTime = day.AddDays(-1), MaximumDateTime = day.AddDays(1) };

        // A size of 10 equals MinimumSize and is kept, while 100 equals MaximumSize and is
        // skipped. A date equal to MaximumDateTime is skipped, and size 0 is skipped even with
        // empty filters.
        Assert.False(Filtering.ShouldSkipObjectBecauseOfFilters(Obj(10, day), filters));
        Assert.True(Filtering.ShouldSkipObjectBecauseOfFilters(Obj(100, day), filters));
        Assert.True(Filtering.ShouldSkipObjectBecauseOfFilters(Obj(50, day.AddDays(1)), filters));
        Assert.True(Filtering.ShouldSkipObjectBecauseOfFilters(Obj(0, day), new FiltersDto()));
    }
}

public class DiscoveryStateTests
{
    [Fact]
    public void Basic_state_maps_per_mode_and_object_requests_are_not_applicable()
    {
        var directory = new DirectoryDiscoveryInformation { DirectoryDetails = "d/", ScanExecutionId = "e" };
        var obj = new ObjectDiscoveryInformation { ObjectMetadata = "{}" };

        // The basic state maps to the state for each mode. Object-mode information is always
        // NotApplicable.
        Assert.Equal(DiscoveryRequestFinishedState.StorageDiscoveryFailed,
            new StorageDiscoveryInformation().GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed));
        Assert.Equal(DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted,
            directory.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed));
        Assert.Equal(DiscoveryRequestFinishedState.NotApplicable,
            obj.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed));
    }

    [Fact]
    public void File_not_found_reports_an_internal_error_with_the_path()
    {
        // With directory information, the result is DirectoryDiscoveryFailed. Without it, the
        // result is NotApplicable. Either way there is a single JSON error holding the Internal
        // type as an integer and the path.
        var withInfo = DiscoveryRequestFinishedInformation.FileNotFound("x/y.txt",
            new DirectoryDiscoveryInformation { DirectoryDetails = "x/", ScanExecutionId = "e" });
        var withoutInfo = DiscoveryRequestFinishedInformation.FileNotFound("x/y.txt");

        Assert.Equal(DiscoveryRequestFinishedState.DirectoryDiscoveryFailed, withInfo.DiscoveryRequestFinishedState);
        Assert.Equal(DiscoveryRequestFinishedState.NotApplicable, withoutInfo.DiscoveryRequestFinishedState);
        var error = Assert.Single(withInfo.Errors);
        Assert.Contains($"\"type\":{(int)ProcessErrorType.Internal}", error);
        Assert.Contains("File not found: x/y.txt", error);
    }

    [Fact]
    public void Undefined_object_discovery_type_reads_as_absent()
    {
        // Undefined reads as null, while any other value is returned as it is.
        Assert.Null(new ObjectDiscoveryInformation { ObjectMetadata = "{}", ObjectDiscoveryType = ObjectDiscoveryType.Undefined }.GetObjectDiscoveryType());
        Assert.Equal(ObjectDiscoveryType.Rediscovery,
            new ObjectDiscoveryInformation { ObjectMetadata = "{}", ObjectDiscoveryType = ObjectDiscoveryType.Rediscovery }.GetObjectDiscoveryType());
        Assert.Equal(string.Empty, new StorageDiscoveryInformation().GetFolderDetails());
    }
}

public class ThrottleTests
{
    [Fact]
    public async Task Over_limit_queue_sets_flag_waits_until_it_drains_then_clears_flag()
    {
        // WithScanning at Low priority reads the depth of the ready-for-scan queue. The sequence
        // 6000, 6000, 100 keeps it over the limit for two reads, and the third read finds it
        // drained.
        var key = ThrottleQueueCacheKeys.GetKey("object_ready_for_scan_queue", MessagePriority.Low);
        var cache = new Mock<ICacheHashService>();
        cache.SetupSequence(c => c.Get<int?>(key, It.IsAny<CancellationToken>()))
            .ReturnsAsync(6000).ReturnsAsync(6000).ReturnsAsync(100);

        await DiscoveryThrottleHelper.ThrottleBeforePublish(cache.Object, "s1", MessagePriority.Low, ScanProcessFlowMessage.WithScanning, default);

        cache.Verify(c => c.Get<int?>(key, It.IsAny<CancellationToken>()), Times.Exactly(3));
        // The throttled flag is set once, with sliding expiration, while the wait lasts, and
        // removed once when the queue drains.
        cache.Verify(c => c.Set("ScanId-s1-Throttled", true, It.Is<CacheOptions>(o => o.ExpirationType == ExpirationType.Sliding), It.IsAny<CancellationToken>()), Times.Once);
        cache.Verify(c => c.RemoveCacheItem("ScanId-s1-Throttled", It.IsAny<CancellationToken>()), Times.Once);
    }

    [Fact]
    public async Task Depth_at_the_limit_or_missing_does_not_throttle()
    {
        var cache = new Mock<ICacheHashService>();
        // WithoutScanning at High priority reads the not-scanned queue. A depth equal to the
        // maximum does not count as over the limit, so the flag is never set or removed.
        cache.Setup(c => c.Get<int?>(ThrottleQueueCacheKeys.GetKey("object_not_scanned_queue", MessagePriority.High), It.IsAny<CancellationToken>()))
            .ReturnsAsync(EnvironmentVariable.DiscoveryThrottlerNotScannedMaxPendingFiles);

        await DiscoveryThrottleHelper.ThrottleBeforePublish(cache.Object, "s1", MessagePriority.High, ScanProcessFlowMessage.WithoutScanning, default);

        cache.Verify(c => c.Set(It.IsAny<string>(), It.IsAny<bool>(), It.IsAny<CacheOptions>(), It.IsAny<CancellationToken>()), Times.Never);
        cache.Verify(c => c.RemoveCacheItem(It.IsAny<string>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task Retry_pipeline_retries_results_over_the_limit_but_not_exceptions()
    {
        var calls = 0;
        // The pipeline retries while the result is over the limit: one call plus three retries
        // makes 4 calls. It then returns the last result, 9999, instead of throwing.
        var result = await DiscoveryThrottlePolicy.DiscoveryThrottlerMaxPendingFilesPolicy.ExecuteAsync(_ => { calls++; return ValueTask.FromResult(9999); });
        Assert.Equal((9999, 4), (result, calls));

        calls = 0;
        // Exceptions are not retried, so an exception thrown on the first call ends the run after
        // exactly one call.
        await Assert.ThrowsAsync<InvalidOperationException>(async () =>
            await DiscoveryThrottlePolicy.DiscoveryThrottlerMaxPendingFilesPolicy.ExecuteAsync<int>(_ => { calls++; throw new InvalidOperationException(); }));
        Assert.Equal(1, calls);
    }
}
