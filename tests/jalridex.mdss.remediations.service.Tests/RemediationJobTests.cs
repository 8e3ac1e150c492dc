/*
 * End-to-end tests of the remediation service through the event bus, Redis and the files database
 * that ServiceFixture provides. Each test seeds a file and its remediations with AddScannedFile,
 * or seeds rows directly, then publishes the event or RPC the service consumes. The tests then
 * wait for what the service emits, which the fixture collects in Started, PostProcesses,
 * PostProcessed and FolderDeletes. Completion events are built from the captured start event, so
 * the service receives back the exact action it dispatched. Results are read from the files
 * database through ServiceFixture.Files(), from Redis keys, or from RPC responses. Every event
 * carries an empty tenant id.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.events;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace jalridex.mdss.remediations.tests;

/// <summary>
/// IClassFixture gives every test in the class the same ServiceFixture, so the captured event
/// collections are shared. That is why each wait filters by file id.
/// </summary>
public sealed class RemediationJobTests(ServiceFixture fixture) : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// Options for publishing to the high-priority object-scanned queue as a fanout competing
    /// consumer. PublishScanned marks its events High to match.
    /// </summary>
    private static readonly EventBusOptions ObjectScannedHigh =
        EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_High", "scanning_remediation_high");

    /// <summary>
    /// The fanout exchange name that cancel-file events are published on.
    /// </summary>
    private const string CancelFileExchange = "files_exchange";

    /// <summary>
    /// Builds an enabled remediation with a new id, workflow "wf", the given type and handling, and
    /// an empty JSON configuration. Move and copy cases replace the configuration through To.
    /// </summary>
    private static RemediationDto Remediation(RemediationType type, RemediationHandlingType handling) => new()
    {
        Id = Guid.NewGuid().ToString("N"), WorkflowId = "wf", IsEnabled = true, Configuration = "{}", Type = type, HandlingType = handling
    };

    /// <summary>A remediation whose move or copy goes to a destination storage that the storage look-ups answer.</summary>
    private RemediationDto To(RemediationType type, RemediationHandlingType handling)
    {
        // The destination is registered with the fixture under the name "quarantine". The
        // destination account below carries only that storage's account id.
        var destination = fixture.AddStorage("quarantine");
        var remediation = Remediation(type, handling);
        remediation.Configuration = JsonParser<MoveCopyRemediationConfigDto>.Serialize(new MoveCopyRemediationConfigDto
            { DestinationStorageInformation = destination, DestinationAccountInformation = new AccountDto { Id = destination.AccountId } });
        return remediation;
    }

    /// <summary>
    /// Publishes an object-scanned event with a constant scan instance id. Complete later copies
    /// the id back from the start event, so the constant never has to match anything else.
    /// </summary>
    private Task PublishScanned(string fileId) => fixture.Bus.Publish(new ObjectScannedEvent
    {
        ObjectId = fileId, ScanInstanceId = "si1", ObjectType = ObjectType.File, TenantId = "", MessagePriority = MessagePriority.High
    }, ObjectScannedHigh);

    /// <summary>
    /// Publishes a completion that echoes the object, scan instance, storage and account metadata,
    /// action details and remediation type of the start event, with retry count 0 and an empty
    /// RemediationError. The result defaults to Success. The options come from RemediationsEvents
    /// for the completion event's name.
    /// </summary>
    private Task Complete(RemediationActionStartEvent start, RemediationResult result = RemediationResult.Success) => fixture.Bus.Publish(new RemediationActionCompletedEvent
    {
        ObjectId = start.ObjectId, ScanInstanceId = start.ScanInstanceId, RetryCount = 0, RemediationError = new RemediationError(),
        Result = result, StorageMetadata = start.StorageMetadata, StorageProtocolType = start.StorageProtocolType,
        AccountMetadata = start.AccountMetadata, ActionDetails = start.ActionDetails, RemediationType = start.RemediationType,
        TenantId = ""
    }, RemediationsEvents.GetOptions(nameof(RemediationActionCompletedEvent)));

    [Fact]
    public async Task Blocked_file_is_sent_to_the_protocol_worker_and_its_completion_finishes_the_file()
    {
        // A file with a "Blocked" scan result and a single Delete remediation.
        var fileId = await fixture.AddScannedFile("Blocked",
            Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Delete));

        await PublishScanned(fileId);

        // ServiceFixture.Next waits for a captured event that matches the predicate. The predicate
        // filters on this file because other tests' events share the collection.
        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.DeleteOriginal, start.ActionDetails.ActionType);
        // Before the worker reports completion, nothing may be post-processed for this file.
        Assert.Empty(fixture.PostProcessed.Where(e => e.ObjectId == fileId));

        await Complete(start);

        // Only the completion lets the file finish, and the final status is Blocked.
        var done = await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        Assert.Equal(PostProcessedObjectStatus.Blocked, done.PostProcessedFileStatus);
        await using var files = ServiceFixture.Files();
        // The completion leaves at least one remediation action row for the file in the files
        // database.
        Assert.True(await files.ObjectRemediationActions.AnyAsync(a => a.FileId == fileId));
    }

    [Fact]
    public async Task Completed_quarantine_move_has_the_post_process_delete_the_original()
    {
        // A Move remediation whose destination is resolvable is started as MoveBlocked.
        var fileId = await fixture.AddScannedFile("Blocked", To(RemediationType.BlockedFileRemediation, RemediationHandlingType.Move));

        await PublishScanned(fileId);
        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.MoveBlocked, start.ActionDetails.ActionType);
        await Complete(start);

        // The post-process event is matched by the file id appearing anywhere in its
        // ObjectMetadata string.
        var postProcess = await ServiceFixture.Next(fixture.PostProcesses, e => e.ObjectMetadata.Contains(fileId));
        Assert.True(postProcess.ShouldDeleteMovedFile);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Blocked_move_beside_the_default_keep_has_the_original_deleted_and_the_file_finished_once_both_are_done(bool keepFirst)
    {
        // Two remediations run on the same blocked file: Keep, and Move to a resolvable
        // destination. The two start events are told apart by action type.
        var fileId = await fixture.AddScannedFile("Blocked", Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Keep),
            To(RemediationType.BlockedFileRemediation, RemediationHandlingType.Move));

        await PublishScanned(fileId);
        var keep = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId && e.ActionDetails.ActionType == RemediationActionType.KeepBlocked);
        var move = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId && e.ActionDetails.ActionType == RemediationActionType.MoveBlocked);
        // keepFirst decides which action completes first, so both completion orders are tested.
        var (first, second) = keepFirst ? (keep, move) : (move, keep);
        // After the first completion, the polling below reads the Redis hash
        // "Remediation-Status-{fileId}-{type}" at the first action's id. It checks up to 100
        // times, 100 ms apart (about 10 s), until ObjectActionState is Completed, and treats a
        // missing field as "{}".
        await Complete(first);
        // The first completion is handled (its cached action Completed) and leaves the file to the second.
        using (var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync((Environment.GetEnvironmentVariable("REDIS_HOST") ?? "127.0.0.1") + ":6379"))
            for (var i = 0; i < 100 && JsonParser<ObjectRemediationActionDto>.Deserialize((string?)await redis.GetDatabase().HashGetAsync(
                     $"Remediation-Status-{fileId}-{(RemediationType)first.RemediationType}", first.ActionDetails.ActionId) ?? "{}")?.ObjectActionState != ObjectActionState.Completed; i++)
                await Task.Delay(100);
        // The extra two seconds give any premature post-processed event time to arrive. Without
        // them, the emptiness check could pass only because it ran too early.
        await Task.Delay(2000);
        Assert.Empty(fixture.PostProcessed.Where(e => e.ObjectId == fileId));
        // Only the second completion may finish the file.
        await Complete(second);

        // The post-process event still asks for the moved file's original to be deleted, whichever
        // action completed first.
        var postProcess = await ServiceFixture.Next(fixture.PostProcesses, e => e.ObjectMetadata.Contains(fileId));
        Assert.True(postProcess.ShouldDeleteMovedFile);
        // The file is then finished. Next throws if no post-processed event arrives.
        await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
    }

    [Fact]
    public async Task Blocked_delete_is_started_when_a_later_blocked_move_has_no_destination_storage()
    {
        // The move's destination storage is registered and then removed from fixture.Storages, so
        // looking it up finds nothing.
        var move = Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Move);
        var gone = fixture.AddStorage("gone" + move.Id);
        fixture.Storages.TryRemove(gone.Id, out _);
        move.Configuration = JsonParser<MoveCopyRemediationConfigDto>.Serialize(new MoveCopyRemediationConfigDto
            { DestinationStorageInformation = gone, DestinationAccountInformation = new AccountDto { Id = gone.AccountId } });
        // The Delete remediation is listed before that Move for the same blocked file.
        var fileId = await fixture.AddScannedFile("Blocked", Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Delete), move);

        await PublishScanned(fileId);

        // The first start event for the file is expected to be the delete, even though the move
        // cannot be resolved.
        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.DeleteOriginal, start.ActionDetails.ActionType);
    }

    /// <summary>
    /// Copy of a blocked file starts CopyBlocked and is recorded as BlockedCopied. Keeping a
    /// sanitized file starts KeepSanitized and is recorded as CdrAcknowledge. In both cases the
    /// recorded state is Applied.
    /// </summary>
    [Theory]
    [InlineData(RemediationType.BlockedFileRemediation, RemediationHandlingType.Copy, RemediationActionType.CopyBlocked, ObjectActionType.BlockedCopied)]
    [InlineData(RemediationType.Sanitize, RemediationHandlingType.Keep, RemediationActionType.KeepSanitized, ObjectActionType.CdrAcknowledge)]
    public async Task Completed_blocked_copy_and_sanitize_of_an_infected_file_are_recorded_applied(RemediationType type,
        RemediationHandlingType handling, RemediationActionType started, ObjectActionType recorded)
    {
        var fileId = await fixture.AddScannedFile("Blocked", To(type, handling));

        await PublishScanned(fileId);
        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(started, start.ActionDetails.ActionType);
        await Complete(start);

        await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        await using var files = ServiceFixture.Files();
        // SingleAsync also requires that exactly one action row exists for the file.
        var action = await files.ObjectRemediationActions.SingleAsync(a => a.FileId == fileId);
        Assert.Equal((recorded, ObjectActionState.Applied), (action.ObjectActionType, action.ObjectActionState));
    }

    /// <summary>
    /// Each case gives the files-row flags expected after one completion. A successful move sets
    /// only the applied-remediation flag, a successful sanitize also sets the sanitization flag,
    /// and a failed sanitize sets only the failed-sanitization flag.
    /// </summary>
    [Theory]
    [InlineData(RemediationType.BlockedFileRemediation, RemediationHandlingType.Move, RemediationResult.Success, true, false, false)]
    [InlineData(RemediationType.Sanitize, RemediationHandlingType.Keep, RemediationResult.Success, true, true, false)]
    [InlineData(RemediationType.Sanitize, RemediationHandlingType.Keep, RemediationResult.Failed, false, false, true)]
    public async Task Finished_files_row_carries_the_remediation_flags_of_its_actions_final_states(RemediationType type, RemediationHandlingType handling,
        RemediationResult result, bool remediated, bool sanitized, bool failedSanitization)
    {
        var fileId = await fixture.AddScannedFile("Blocked", To(type, handling));

        await PublishScanned(fileId);
        // The completion carries the case's result, so the failed case reaches the service as a
        // failed remediation.
        await Complete(await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId), result);

        await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        await using var files = ServiceFixture.Files();
        var row = await files.Files.SingleAsync(f => f.Id == fileId);
        Assert.Equal((remediated, sanitized, failedSanitization), (row.HasAppliedRemediation, row.HasAppliedSanitization, row.HasFailedSanitization));
    }

    [Fact]
    public async Task Identity_link_and_action_requests_named_by_the_source_id_are_stored_under_its_hash_with_the_linked_hash()
    {
        // The file is seeded without remediations, since only its identity rows are used.
        var fileId = await fixture.AddScannedFile("Blocked");
        var source = "oi" + fileId;

        // As the workers send them after a copy or sanitize (link) and after a move (action): the source identity by id only.
        var linked = await fixture.Bus.PublishRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(
            new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.Create, JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest(source,
                new CreateAndLinkObjectIdentityData("h2", "/quarantine/a.txt", "quarantine", ProcessingType.OnDemand, ObjectIdentityType.Original,
                    IdentityActionRemediationType.Copied, DateTime.UtcNow))), MessagePriority.High) { TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc));
        // The action update names the source identity by id only and records a Moved remediation
        // at the quarantine path.
        var moved = await fixture.Bus.PublishRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(
            new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateActions, JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest(source,
                new RemediationDetails(DateTime.UtcNow, "/quarantine/a.txt", IdentityActionRemediationType.Moved))), MessagePriority.High) { TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc));

        // Both RPCs must succeed before the rows are checked.
        Assert.Equal((RpcResponse.ResultType.Success, RpcResponse.ResultType.Success), (linked.Result, moved.Result));
        await using var files = ServiceFixture.Files();
        // The link request creates a new identity under the quarantine storage, and its id is
        // returned in the response.
        Assert.True(await files.ObjectIdentity.AnyAsync(o => o.Id == linked.ObjectIdentityId && o.StorageId == "quarantine"));
        var actions = await files.ObjectIdentityActions.Where(a => a.ObjectIdentityId == source).ToListAsync();
        // Both actions, one from the link and one from the move, carry the source identity's hash,
        // although neither request sent it.
        Assert.Equal(2, actions.Count(a => a.ObjectIdentityHash == "oih" + fileId));
        var linkedHash = (await files.ObjectIdentity.SingleAsync(o => o.Id == linked.ObjectIdentityId)).ObjectIdentityHash;
        // At least one action points at the linked identity by both its id and its stored hash.
        Assert.Contains(actions, a => a.LinkedObjectIdentityId == linked.ObjectIdentityId && a.LinkedObjectIdentityHash == linkedHash);
    }

    [Fact]
    public async Task Tagging_remediation_sends_its_start_event_with_the_workflows_tags()
    {
        var tagging = Remediation(RemediationType.Tagging, RemediationHandlingType.Keep);
        // The tagging remediation uses the default tagging configuration.
        tagging.Configuration = JsonParser<TaggingRemediationConfigDto>.Serialize(DefaultFileTaggingConfigDto.Create()); // as 061 stores it
        // An "Allowed" file, so the tagging is started even without a blocked result.
        var fileId = await fixture.AddScannedFile("Allowed", tagging);

        await PublishScanned(fileId);

        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.Tagging, start.ActionDetails.ActionType);
        // The action metadata deserializes to FileTaggingMetadata. The second tag of the default
        // configuration is the one checked.
        var tag = JsonParser<FileTaggingMetadata>.Deserialize(start.ActionDetails.ActionMetadata).TaggingConfigMessage.FileTags.ElementAt(1);
        Assert.Equal(("MetaDefenderFileId", TagType.MetaDefenderFileId), (tag.ObjectTagKey?.CustomName, tag.TagType));
    }

    [Fact]
    public async Task Object_information_update_changes_the_files_row()
    {
        var fileId = await fixture.AddScannedFile("Allowed");
        // Every field the test later checks gets a value that differs from the seeded row, such as
        // the name, path, hash, size 7, a fixed UTC date and new storage metadata.
        var updated = new ObjectMessage
        {
            Id = fileId, Name = "b.txt", Path = "/new/b.txt", PathForDisplay = "/new/b.txt", Hash = "h2", Size = 7,
            LastModified = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), ObjectStorageMetadata = "{\"v\":2}", ScanId = "scan" + fileId
        };

        // The update goes out as an RPC carrying the file id and the serialized ObjectMessage.
        var response = await fixture.Bus.PublishRpc<ObjectInformationDbRpcEvent, ObjectInformationDbRpcResponse>(
            new ObjectInformationDbRpcEvent(ObjectInformationDbEventType.UpdateObjectInformationDbRequestRpc, fileId, JsonParser<ObjectMessage>.Serialize(updated)) { TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.ObjectInformationDbRpc));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        await using var files = ServiceFixture.Files();
        var row = await files.Files.SingleAsync(f => f.Id == fileId);
        // Comparing tuples checks all six columns in one assertion.
        Assert.Equal(("b.txt", "/new/b.txt", "h2", 7L, updated.LastModified, "{\"v\":2}"),
            (row.Name, row.Path, row.Hash, row.Size, row.LastModified, row.ObjectStorageMetadata));
    }

    [Fact]
    public async Task Clean_file_without_remediation_finishes_directly()
    {
        // An "Allowed" file with no remediations.
        var fileId = await fixture.AddScannedFile("Allowed");

        await PublishScanned(fileId);

        // The file is finished as Clean without any worker round trip.
        var done = await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        Assert.Equal(PostProcessedObjectStatus.Clean, done.PostProcessedFileStatus);
        // No start event was ever sent for this file.
        Assert.Empty(fixture.Started.Where(e => e.ObjectId == fileId));
    }

    [Fact]
    public async Task Not_scanned_file_gets_its_discovered_file_remediation()
    {
        // The file has a DiscoveredFileRemediation with Delete handling, which is what the
        // not-scanned path applies.
        var fileId = await fixture.AddScannedFile("Allowed",
            Remediation(RemediationType.DiscoveredFileRemediation, RemediationHandlingType.Delete));

        // Not-scanned events go over direct-exchange options built here rather than through
        // RemediationsEvents.
        await fixture.Bus.Publish(new ObjectNotScannedEvent { ObjectId = fileId, TenantId = "", MessagePriority = MessagePriority.High },
            new EventBusOptions("object_not_scanned_queue", "discovery_remediation", "direct", "object_not_scanned"));

        var start = await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        Assert.Equal(RemediationActionType.DeleteOriginal, start.ActionDetails.ActionType);
    }

    [Fact]
    public async Task Not_scanned_file_under_the_default_keeps_is_finished()
    {
        // Both remediations are Keep: one for allowed and one for blocked files.
        var fileId = await fixture.AddScannedFile("Allowed", Remediation(RemediationType.AllowedFileRemediation, RemediationHandlingType.Keep),
            Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Keep));

        await fixture.Bus.Publish(new ObjectNotScannedEvent { ObjectId = fileId, TenantId = "", MessagePriority = MessagePriority.High },
            new EventBusOptions("object_not_scanned_queue", "discovery_remediation", "direct", "object_not_scanned"));

        // Under these keeps, the not-scanned file is expected to finish without any action being
        // started.
        await ServiceFixture.Next(fixture.PostProcessed, e => e.ObjectId == fileId);
        Assert.Empty(fixture.Started.Where(e => e.ObjectId == fileId));
    }

    [Fact]
    public async Task Object_identity_rpc_deletes_the_identity_in_postgresql()
    {
        var id = Guid.NewGuid().ToString("N");
        await using (var db = ServiceFixture.Files())
        {
            // The identity row is seeded directly in PostgreSQL with the "oi" id and "oih" hash
            // pattern.
            db.ObjectIdentity.Add(new database.common.ObjectIdentity
            {
                Id = "oi" + id, StorageId = "st", LastModifiedTime = DateTime.UtcNow, StorageObjectHash = "h", Path = "/b.txt",
                ProcessingType = core.infrastructure.ProcessingType.OnDemand, Type = core.infrastructure.ObjectIdentityType.Original,
                ObjectIdentityHash = "oih" + id, CreatedAt = DateTime.UtcNow, LastUpdated = DateTime.UtcNow, TenantId = ""
            });
            // One action is seeded for the identity, so the delete must also remove dependent
            // rows.
            db.ObjectIdentityActions.Add(new database.common.ObjectIdentityAction
            {
                Id = "a" + id, ObjectIdentityId = "oi" + id, ObjectIdentityHash = "oih" + id, ActionCategory = ObjectAction.Remediation,
                Date = DateTime.UtcNow, CreatedAt = DateTime.UtcNow, LastUpdated = DateTime.UtcNow, TenantId = ""
            });
            // Saving inside the block disposes the context before the RPC runs.
            await db.SaveChangesAsync();
        }

        // The rows go (actions by cascade), and the response reports the identity's delete.
        var response = await fixture.Bus.PublishRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(
            new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.DeleteObjectIdentityDbRequest,
                JsonParser<DeleteObjectIdentityDbRequest>.Serialize(new DeleteObjectIdentityDbRequest { ObjectIdentityId = "oi" + id }),
                MessagePriority.High) { TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc));

        // The RPC answers Success.
        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        await using var files = ServiceFixture.Files();
        // Both the identity row and its action rows must be gone afterwards.
        Assert.False(await files.ObjectIdentity.AnyAsync(o => o.Id == "oi" + id));
        Assert.False(await files.ObjectIdentityActions.AnyAsync(o => o.ObjectIdentityId == "oi" + id));
    }

    [Theory]
    [InlineData("/empty", RpcResponse.ResultType.Success)]
    [InlineData("/refused", RpcResponse.ResultType.Failed)]
    public async Task Delete_empty_folders_sends_the_scan_folders_to_the_protocol_worker_and_answers_as_it_replies(string folder, RpcResponse.ResultType expected)
    {
        var fileId = await fixture.AddScannedFile("Allowed");
        // The scan is looked up in fixture.Scans under "scan" plus the file id, and its storage in
        // fixture.Storages.
        var scan = fixture.Scans["scan" + fileId];
        using (var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(
                   (Environment.GetEnvironmentVariable("REDIS_HOST") ?? "127.0.0.1") + ":6379"))
            await redis.GetDatabase().SortedSetAddAsync($"EmptyFolders-Scan-{scan.Id}", folder, 1);

        // The folder was added with score 1 to the Redis sorted set "EmptyFolders-Scan-{scan.Id}"
        // just before. ShouldDeleteEntries is true.
        var response = await fixture.Bus.PublishRpc<DeleteEmptyFoldersEvent, DeleteEmptyFoldersRpcResponse>(
            new DeleteEmptyFoldersEvent { Scan = scan, Storage = fixture.Storages[scan.StorageId], ShouldDeleteEntries = true, TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.DeleteFolders));

        // The RPC result follows the worker's reply: Success for "/empty" and Failed for
        // "/refused".
        Assert.Equal(expected, response.Result);
        // In both cases the folder is sent to the worker. The event is matched by the storage id
        // inside its StorageMetadata.
        var sent = await ServiceFixture.Next(fixture.FolderDeletes, e => e.StorageMetadata.Contains(scan.StorageId));
        Assert.Contains(folder, sent.FolderPaths);
    }

    [Fact]
    public async Task Delete_empty_folders_sends_every_page_of_the_scan_folders()
    {
        var fileId = await fixture.AddScannedFile("Allowed");
        var scan = fixture.Scans["scan" + fileId];
        // 250 folder paths, "/empty0" through "/empty249", all added to the scan's sorted set.
        var folders = Enumerable.Range(0, 250).Select(i => $"/empty{i}").ToArray();
        using (var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(
                   (Environment.GetEnvironmentVariable("REDIS_HOST") ?? "127.0.0.1") + ":6379"))
            await redis.GetDatabase().SortedSetAddAsync($"EmptyFolders-Scan-{scan.Id}",
                folders.Select(f => new StackExchange.Redis.SortedSetEntry(f, 1)).ToArray());

        var response = await fixture.Bus.PublishRpc<DeleteEmptyFoldersEvent, DeleteEmptyFoldersRpcResponse>(
            new DeleteEmptyFoldersEvent { Scan = scan, Storage = fixture.Storages[scan.StorageId], ShouldDeleteEntries = true, TenantId = "" },
            RemediationsEvents.GetOptions(RemediationsEvents.DeleteFolders));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        // The paths are collected across every captured folder-delete event for this storage, read
        // right after the RPC answer without waiting.
        var sent = fixture.FolderDeletes.Where(e => e.StorageMetadata.Contains(scan.StorageId)).SelectMany(e => e.FolderPaths);
        // Both sides are sorted before comparison, so any omitted, extra or repeated path fails,
        // whatever order the events arrived in.
        Assert.Equal(folders.Order(), sent.Order());
    }

    [Fact]
    public async Task Cancel_file_clears_the_files_remediation_status_in_redis()
    {
        var fileId = await fixture.AddScannedFile("Blocked",
            Remediation(RemediationType.BlockedFileRemediation, RemediationHandlingType.Delete));
        // The file is started first, so its remediation state exists in Redis before the cancel.
        await PublishScanned(fileId);
        await ServiceFixture.Next(fixture.Started, e => e.ObjectId == fileId);
        using var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(
            (Environment.GetEnvironmentVariable("REDIS_HOST") ?? "127.0.0.1") + ":6379");
        // This is the Redis key of the file's handler queue, which the test expects to exist once
        // a remediation has started.
        var queueKey = $"Remediation-Status-{fileId}-handler-queue";
        Assert.True(await redis.GetDatabase().KeyExistsAsync(queueKey));

        // The cancel goes out on the files fanout exchange and lists this file alone.
        await fixture.Bus.Publish(new CancelFileEvent { FilesCancelInformation = [new FileCancelInformation { FileId = fileId }], TenantId = "" },
            EventBusOptions.ForFanoutPublisher(CancelFileExchange, new FanoutPublisherQueueOptions()));

        // The key is polled up to 100 times, 100 ms apart (about 10 s), until it is removed.
        for (var i = 0; i < 100 && await redis.GetDatabase().KeyExistsAsync(queueKey); i++) await Task.Delay(100);
        Assert.False(await redis.GetDatabase().KeyExistsAsync(queueKey));
    }
}
