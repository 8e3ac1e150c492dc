/*
 * Integration tests that drive the workflow manager service over its message bus, using both
 * request/reply calls and one-way publishes. They cover workflow rules and import, real-time scan
 * setup, the polling limit, scan finish filtering, default remediations, deletion with cleanup,
 * reprocess refusal, move remediation settings, snapshot failure, storage renames and snapshot
 * re-encryption. The private helpers build on each other: AddRtpScan registers an SMB storage in
 * the fixture and creates a real-time scan, EnablePolling configures that scan, and Scans reads
 * scans back by id. Some tests write straight to PostgreSQL or Redis to set up states the RPC
 * surface cannot reach, and they undo that state or use fresh ids so tests don't collide.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.workflowmanager.service;
using Npgsql;
using Xunit;

namespace jalridex.mdss.workflowmanager.tests;

public sealed partial class WorkflowManagerJobTests
{
    [Fact]
    public async Task Workflow_rules_are_updated_and_a_default_workflow_is_imported()
    {
        // The first eight hex digits of a new Guid give each workflow a unique name, so tests
        // sharing one database do not clash on names.
        var id = await AddWorkflow("rules-" + Guid.NewGuid().ToString("N")[..8]);
        // Replaces the rule list with two entries; the read that follows checks that the stored
        // list keeps both values in order.
        var updated = await fixture.Rpc<UpdateWorkflowEvent, UpdateWorkflowRpcResponse>(new UpdateWorkflowEvent
            { WorkflowId = id, Workflow = new UpdateWorkflowDto { Rules = ["a", "b"] }, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);
        var read = await fixture.Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
            { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = id }, TenantId = "" });
        Assert.Equal(["a", "b"], read.Workflow.Rules);

        // The import uses a fresh Guid as the workflow id, so it cannot collide with an existing
        // workflow; the last test in the file checks the colliding case.
        var imported = await fixture.Rpc<ImportWorkflowEvent, ImportWorkflowRpcResponse>(new ImportWorkflowEvent
        {
            Workflow = new ImportWorkflowDto
            {
                Id = Guid.NewGuid().ToString(), Name = "imported", Type = WorkflowTypeDto.Default, Rules = ["rule"],
                ScanProcessFlow = ScanProcessFlowDto.WithoutScanning, Filters = new FiltersDto(), Remediations = []
            },
            Storages = [], UserInfo = User, TenantId = ""
        });
        Assert.Equal(RpcResponse.ResultType.Success, imported.Result);
    }

    /// <summary>
    /// The storage must exist in fixture.Storages before CreateRtpScanEvent is sent, since the scan
    /// is created against that storage id; it is marked Operational and uses the SMB protocol.
    /// </summary>
    private async Task<(string StorageId, string ScanId)> AddRtpScan(string workflowId)
    {
        var storageId = Guid.NewGuid().ToString();
        fixture.Storages[storageId] = new NewStorage
        {
            Id = storageId, Name = "smb", AccountId = "acc", StorageType = new NewStorageType { ProtocolType = StorageProtocolType.Smb },
            StorageStatus = new NewStorageStatus { StatusType = StorageStatusType.Operational }
        };
        var created = await fixture.Rpc<CreateRtpScanEvent, CreateRtpScanRpcResponse>(new CreateRtpScanEvent
            { StorageId = storageId, WorkflowId = workflowId, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, created.Result);
        // The null-forgiving ScanId is safe to read only because the preceding assertion has
        // already required a successful reply.
        return (storageId, created.ScanId!);
    }

    /// <summary>
    /// Returns the reply without checking it, so callers can assert either Result or, in the cloud
    /// limit test, the specific ResponseKey.
    /// </summary>
    private Task<ConfigureRtpScanRpcResponse> EnablePolling(string storageId, string scanId, string workflowId) =>
        fixture.Rpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(new ConfigureRtpScanEvent
        {
            StorageId = storageId, ScanId = scanId, WorkflowId = workflowId, UserInfo = User, TenantId = "",
            ScanConfigDto = new ScanConfigDto { RealTimeScanConfig = new RealTimeScanConfigDto { IsEnabled = true, HandlingType = RealTimeHandlingType.Polling } }
        });

    /// <summary>
    /// Filters on a one-element ScanId list, so the result holds one scan while it exists and
    /// becomes empty once it is deleted; the deletion test relies on that.
    /// </summary>
    private async Task<List<ScanDto>> Scans(string scanId) =>
        (await fixture.Rpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
            { Filter = new GetScanEventFilter { ScanId = [scanId] }, QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = "" })).Scans!.ToList();

    [Fact]
    public async Task Real_time_scan_configured_with_polling_is_stored_enabled()
    {
        var workflowId = await AddWorkflow("rtp-" + Guid.NewGuid().ToString("N")[..8]);
        var (storageId, scanId) = await AddRtpScan(workflowId);

        Assert.Equal(RpcResponse.ResultType.Success, (await EnablePolling(storageId, scanId, workflowId)).Result);

        // The job dispatcher's polling asks for the real-time scans and starts the enabled ones.
        var polled = await fixture.Rpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
            { Filter = new GetScanEventFilter { ScanType = [ScanType.RealtimeProcess] }, QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = "" });
        // Assert.Single with a predicate picks this test's scan out of all real-time scans, which
        // other tests may also have created.
        var scan = Assert.Single(polled.Scans!, s => s.Id == scanId);
        Assert.True(scan.ScanConfigDto.RealTimeScanConfig!.IsEnabled);
        // Although polling was requested, the test expects the stored handling type to read back
        // as Local.
        Assert.Equal(RealTimeHandlingType.Local, scan.ScanConfigDto.RealTimeScanConfig.HandlingType);
    }

    [Fact]
    public async Task Event_based_real_time_scan_of_a_SharePoint_storage_asks_for_Graph_subscriptions_which_a_scan_update_stores()
    {
        var workflowId = await AddWorkflow("graph-" + Guid.NewGuid().ToString("N")[..8]);
        var storageId = Guid.NewGuid().ToString();
        // The Source JSON and the GraphSdk/SharePoint type are what the Graph subscription request
        // is expected to echo back, as checked further down.
        fixture.Storages[storageId] = new NewStorage
        {
            Id = storageId, Name = "sharepoint", AccountId = "acc", ClientId = "client", Source = """{"Group":"team"}""",
            StorageType = new NewStorageType { ProtocolType = StorageProtocolType.GraphSdk, VendorType = StorageVendorType.SharePoint },
            StorageStatus = new NewStorageStatus { StatusType = StorageStatusType.Operational }
        };
        var scanId = (await fixture.Rpc<CreateRtpScanEvent, CreateRtpScanRpcResponse>(new CreateRtpScanEvent { StorageId = storageId, WorkflowId = workflowId, UserInfo = User, TenantId = "" })).ScanId!;
        // RunContinuationsAsynchronously keeps the test's continuation from running inline inside
        // the bus handler that completes the task.
        var asked = new TaskCompletionSource<GraphSubscriptionEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler must be subscribed before the configure call, or the subscription request
        // could be sent before anyone listens for it.
        await fixture.Bus.SubscribeRpc<GraphSubscriptionEvent, GraphSubscriptionRpcResponse>(WorkflowManagerEvents.GetOptions(nameof(GraphSubscriptionEvent)), (e, _) =>
        {
            // Requests for other scans are still answered with Success but are not recorded, and
            // TrySetResult ignores repeat requests for this scan.
            if (e.ScanId == scanId) asked.TrySetResult(e);
            return Task.FromResult(new GraphSubscriptionRpcResponse { Result = RpcResponse.ResultType.Success });
        });

        var configured = await fixture.Rpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(new ConfigureRtpScanEvent
        {
            StorageId = storageId, ScanId = scanId, WorkflowId = workflowId, UserInfo = User, TenantId = "", MdssBaseUrl = "https://mdss.local.test",
            ScanConfigDto = new ScanConfigDto { RealTimeScanConfig = new RealTimeScanConfigDto { IsEnabled = true, HandlingType = RealTimeHandlingType.EventBased } }
        });

        Assert.Equal(RpcResponse.ResultType.Success, configured.Result);
        // The 30-second limit turns a missing subscription request into a timeout failure instead
        // of a hung test.
        var request = await asked.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // Comparing tuples checks the action, account and source together in one assertion.
        Assert.Equal((GraphSubscriptionActionType.Create, "acc", """{"Group":"team"}"""), (request.ActionType, request.AccountId, request.StorageSource));
        // The job dispatcher keeps the subscriptions in the scan's additional properties through a scan update.
        const string subscriptions = """[{"ListId": "team~Documents", "SubscriptionId": "s1"}]""";
        var updated = await fixture.Rpc<UpdateScanEvent, UpdateScanRpcResponse>(new UpdateScanEvent
            { Scan = new UpdateScanDto { ScanId = scanId, AdditionalProperties = subscriptions, LogAudit = false }, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);
        // Reads the scan back by id to show that the update stored the subscription JSON exactly
        // as sent.
        Assert.Equal(subscriptions, Assert.Single(await Scans(scanId)).AdditionalProperties);
    }

    [Fact]
    public async Task Cloud_deployment_applies_the_cloud_polling_limit()
    {
        var workflowId = await AddWorkflow("cloud-" + Guid.NewGuid().ToString("N")[..8]);
        var (storageId, scanId) = await AddRtpScan(workflowId);
        // The ffffffff- prefix makes this id sort after ordinary Guid strings in text order, so
        // the inserted row is the one with the highest id.
        var settingId = "ffffffff-" + Guid.NewGuid();
        // Connects straight to the test database named by POSTGRESQL_URL; the variable must be set
        // or the null-forgiving read fails.
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // The deployment_type row with the highest id wins; the fixture's CLOUD_RTP_POLLING_LIMIT is 0.
        await Sql(db, "INSERT INTO settings (\"Id\", \"Key\", \"Value\", \"CreatedAt\", \"LastUpdated\") VALUES ($1, 'deployment_type', '\"Cloud\"', now(), now())", settingId);
        try
        {
            // With the limit at zero, even this first polling scan goes over it, so the reply
            // carries the limit-reached key.
            var response = await EnablePolling(storageId, scanId, workflowId);
            Assert.Equal("REST_API_MSG_START_RTP_SCAN_FAILED_MAX_RUNNING_POLLING_RTP_SCANS_REACHED", response.ResponseKey);
        }
        finally
        {
            // Deleting in finally removes the Cloud row even when the assertion fails, so later
            // tests do not run as a cloud deployment.
            await Sql(db, "DELETE FROM settings WHERE \"Id\" = $1", settingId);
        }
    }

    /// <summary>
    /// Runs a statement with exactly one positional parameter, $1, bound to the given string;
    /// statements with more parameters build their own command, as the snapshot failure test does.
    /// </summary>
    private static async Task Sql(NpgsqlDataSource db, string sql, string value)
    {
        await using var command = db.CreateCommand(sql);
        command.Parameters.Add(new NpgsqlParameter { Value = value });
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// The query the job dispatcher's report retention sends: scans finished before the cutoff.
    /// </summary>
    [Fact]
    public async Task Finish_cutoff_matches_an_old_finished_scan_and_not_a_running_one()
    {
        var workflowId = await AddWorkflow("ret-" + Guid.NewGuid().ToString("N")[..8]);
        // Only the storage of the real-time scan is needed here; the two instant scans below are
        // started on it.
        var (storageId, _) = await AddRtpScan(workflowId);
        var ids = new List<string>();
        for (var i = 0; i < 2; i++)
            ids.Add((await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
                { StorageId = storageId, Name = "scan", WorkflowId = workflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" })).ScanId!);
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // Only the first scan gets a StopTime, 30 days back; the second keeps whatever the service
        // stored when it started.
        await Sql(db, "UPDATE scans SET \"StopTime\" = now() - interval '30 days' WHERE \"Id\" = $1", ids[0]);

        // The cutoff is midnight UTC ten days ago. A scan stopped 30 days ago falls before it, so
        // only ids[0] should match within the two ids.
        var old = await fixture.Rpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
        {
            Filter = new GetScanEventFilter { ScanId = ids, ScanFinish = new ScanDateFilter { EndDate = DateTime.UtcNow.AddDays(-10).Date } },
            QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = ""
        });

        Assert.Equal(ids[0], Assert.Single(old.Scans!).Id);
    }

    /// <summary>
    /// The defaults AddWorkflowCommandHandler gives every workflow but a MetadataCustomsScan one (a scanning workflow's
    /// add is refused here, where no scan pool is served).
    /// </summary>
    [Fact]
    public async Task Discovery_only_workflow_gets_the_default_remediations_of_a_scanning_one()
    {
        // ScanPoolId is set, but WithoutScanning makes this a discovery-only workflow, which the
        // add accepts even though no pool is served.
        var added = await fixture.Rpc<AddWorkflowEvent, AddWorkflowRpcResponse>(new AddWorkflowEvent
        {
            Workflow = new AddWorkflowDto { Name = "flow-" + Guid.NewGuid().ToString("N")[..8], ScanPoolId = "pool", Rules = ["rule"], ScanProcessFlow = ScanProcessFlow.WithoutScanning },
            UserInfo = User, TenantId = ""
        });
        var read = await fixture.Rpc<GetRemediationsEvent, GetRemediationsResponse>(new GetRemediationsEvent
            { QueryType = GetRemediationQueryType.ByWorkflowId, WorkflowId = added.WorkflowId, TenantId = "" });

        // Both sides are ordered before comparing, so the check needs exactly these three
        // remediation types in any order and no others.
        Assert.Equal(new[] { RemediationType.Keep_Allowed, RemediationType.Keep_Blocked, RemediationType.FileTagging }.Order(), read.Entries!.Select(r => r.Type).Order());
    }

    [Fact]
    public async Task Scan_and_real_time_scan_are_deleted_with_their_snapshots_and_cleanup_is_registered()
    {
        var workflowId = await AddWorkflow("del-" + Guid.NewGuid().ToString("N")[..8]);
        var (storageId, rtpScanId) = await AddRtpScan(workflowId);
        // Polling is enabled first so the real-time scan is deleted from its enabled state, not
        // just after creation.
        Assert.Equal(RpcResponse.ResultType.Success, (await EnablePolling(storageId, rtpScanId, workflowId)).Result);
        var started = await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
            { StorageId = storageId, Name = "scan", WorkflowId = workflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, started.Result);

        // These are one-way publishes with no reply, so the loop below has to wait for the side
        // effects instead.
        await fixture.Bus.Publish(new DeleteScanEvent
            {
                Scans = [new ScanDeleteInformation { ScanId = started.ScanId!, DeleteHandling = new DeleteHandling { ForceDelete = true, ScanType = ScanType.Instant } }],
                UserInfo = User, TenantId = ""
            },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.DeleteScan));
        await fixture.Bus.Publish(new DeleteRtpScanEvent
            {
                Scans = [new ScanDeleteInformation { ScanId = rtpScanId, DeleteHandling = new DeleteHandling { ForceDelete = true, ScanType = ScanType.RealTime } }],
                UserInfo = User, TenantId = ""
            },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.DeleteRtpScan));

        // For each scan, waits first for a ScanCleanup scheduled job whose payload mentions the
        // scan id, and then for the scan itself to disappear.
        foreach (var scanId in new[] { started.ScanId!, rtpScanId })
        {
            await ServiceFixture.Next(fixture.ScheduledJobs, j => j.JobName == "ScanCleanup" && j.Payload.Contains(scanId));
            // Polls up to 50 times at 200 ms, about ten seconds, before failing with the message
            // below.
            for (var i = 0; (await Scans(scanId)).Count > 0; i++)
            {
                Assert.True(i < 50, "scan was not deleted");
                await Task.Delay(200);
            }
        }
    }

    [Fact]
    public async Task Multi_select_reprocess_without_file_ids_is_refused_and_leaves_the_scan_not_running()
    {
        var workflowId = await AddWorkflow("reprocess-" + Guid.NewGuid().ToString("N")[..8]);
        var (_, scanId) = await AddRtpScan(workflowId);

        // A multi-select reprocess is sent with no file ids at all.
        var response = await fixture.Rpc<OnDemandReprocessEvent, OnDemandReprocessRpcResponse>(new OnDemandReprocessEvent
            { ScanId = scanId, WorkflowId = workflowId, ReprocessType = OnDemandReprocessType.MultiSelectFileReprocess, UserInfo = User, TenantId = "" });

        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
        // The scan must still exist and must not have been moved into Running by the refused
        // request.
        Assert.NotEqual(ScanningState.Running, Assert.Single(await Scans(scanId)).ScanningState);
    }

    [Fact]
    public async Task Move_destinations_given_as_an_object_get_the_invalid_configuration_reply()
    {
        var workflowId = await AddWorkflow("move-" + Guid.NewGuid().ToString("N")[..8]);
        // The destination is given as a single JSON object; the storage update test sends the
        // accepted form, an array of such objects.
        var response = await AddBlockedFileRemediation(workflowId, "{\"DestinationStorageId\":\"s1\"}", RemediationHandlingType.Move);
        Assert.Equal("REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION", response.ResponseKey);
    }

    [Fact]
    public async Task Import_of_a_workflow_id_that_exists_is_refused_without_adding_its_remediations()
    {
        var workflowId = await AddWorkflow("imp-" + Guid.NewGuid().ToString("N")[..8]);
        var remediationId = Guid.NewGuid().ToString();
        // Reuses the id of the workflow just added, so the import collides with an existing
        // workflow.
        var imported = await fixture.Rpc<ImportWorkflowEvent, ImportWorkflowRpcResponse>(new ImportWorkflowEvent
        {
            Workflow = new ImportWorkflowDto
            {
                Id = workflowId, Name = "imported", Rules = ["rule"], ScanProcessFlow = ScanProcessFlowDto.WithoutScanning, Filters = new FiltersDto(),
                Remediations = [new RemediationDto { Id = remediationId, WorkflowId = workflowId, IsEnabled = true, Configuration = "{}", Type = RemediationType.BlockedFileRemediation, HandlingType = RemediationHandlingType.Delete }]
            },
            Storages = [], UserInfo = User, TenantId = ""
        });

        Assert.NotEqual(RpcResponse.ResultType.Success, imported.Result);
        var read = await fixture.Rpc<GetRemediationsEvent, GetRemediationsResponse>(new GetRemediationsEvent
            { QueryType = GetRemediationQueryType.ByWorkflowId, WorkflowId = workflowId, TenantId = "" });
        // The remediation must not be present afterward, showing the refusal left no partial
        // import behind.
        Assert.DoesNotContain(read.Entries!, r => r.Id == remediationId);
    }

    /// <summary>
    /// The workflow's failover pool is gone (the fixture serves no pool), so the scan's snapshot can't be taken.
    /// </summary>
    [Fact]
    public async Task Scan_whose_snapshot_fails_is_not_kept()
    {
        var storageId = AddStorage(StorageProtocolType.Smb);
        var workflowId = await AddWorkflow("snap-" + Guid.NewGuid().ToString("N")[..8]);
        var poolId = Guid.NewGuid().ToString();
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // Direct SQL sets ScanProcessFlow to 0, the main pool to poolId, and a failover pool id
        // that nothing knows about; the three values bind to $1, $2 and $3 in that order.
        await using (var update = db.CreateCommand("UPDATE scan_workflows SET \"ScanProcessFlow\" = 0, \"ScanPoolId\" = $1, \"FailOverScanPoolId\" = $2 WHERE \"Id\" = $3"))
        {
            foreach (var value in new[] { poolId, Guid.NewGuid().ToString(), workflowId }) update.Parameters.Add(new NpgsqlParameter { Value = value });
            await update.ExecuteNonQueryAsync();
        }
        using var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(jalridex.mdss.caching.CacheServerSettings.GetCacheConnectionString());
        // The SQL update bypasses the service, so the cached copy under this key is deleted to
        // stop the service from using the old workflow.
        await redis.GetDatabase().KeyDeleteAsync("Workflow-" + workflowId);
        // The main pool is cached with no scan instances for five minutes, while the failover pool
        // exists nowhere, so starting the scan has no pool to work with.
        await redis.GetDatabase().StringSetAsync("ScanPool-" + poolId, jalridex.mdcs.common.JsonParser<ScanPoolDto>.Serialize(new ScanPoolDto { Id = poolId, Name = "pool", ScanInstances = [] }), TimeSpan.FromMinutes(5));

        var started = await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
            { StorageId = storageId, Name = "scan", WorkflowId = workflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" });

        Assert.NotEqual(RpcResponse.ResultType.Success, started.Result);
        await using var count = db.CreateCommand("SELECT count(*) FROM scans WHERE \"StorageId\" = $1");
        count.Parameters.Add(new NpgsqlParameter { Value = storageId });
        // count(*) returns a bigint, read as long, so the expected value is 0L; zero rows means no
        // scan was left behind for this storage.
        Assert.Equal(0L, await count.ExecuteScalarAsync());
    }

    [Fact]
    public async Task Storage_update_reaches_the_move_remediation_of_a_cached_workflow()
    {
        var storageId = AddStorage(StorageProtocolType.AwsSdk);
        var workflowId = await AddWorkflow("upd-" + Guid.NewGuid().ToString("N")[..8]);
        // The Move configuration is a JSON array holding one object whose DestinationStorageId is
        // this storage, which is the form this service accepts.
        Assert.Equal(RpcResponse.ResultType.Success, (await AddBlockedFileRemediation(workflowId, $"[{{\"DestinationStorageId\":\"{storageId}\"}}]", RemediationHandlingType.Move)).Result);
        Task<GetSingleWorkflowRpcResponse> Read() => fixture.Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
            { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = workflowId }, TenantId = "" });
        // This first read has to happen before the rename so the workflow is cached with the old
        // destination name.
        await Read(); // caches the workflow with its Move

        var renamed = fixture.Storages[storageId];
        // The storage object is changed in place in fixture.Storages and then sent in the event,
        // so both hold the new name.
        renamed.Name = "renamed-" + storageId;
        await fixture.Bus.Publish(new StorageUpdatedEvent { StorageId = storageId, Storage = renamed, TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StorageUpdatedEvent));

        // Polls up to 50 times at 200 ms until a Move remediation's configuration contains the new
        // storage name.
        for (var i = 0; !(await Read()).Workflow.Remediations!.Any(r => r.HandlingType == RemediationHandlingType.Move && r.Configuration.Contains(renamed.Name)); i++)
        {
            Assert.True(i < 50, "the cached workflow kept the old destination storage");
            await Task.Delay(200);
        }
    }

    [Fact]
    public async Task Snapshot_re_encryption_keeps_a_move_remediation_whose_configuration_is_empty()
    {
        var storageId = AddStorage(StorageProtocolType.Smb);
        var workflowId = await AddWorkflow("snaprem-" + Guid.NewGuid().ToString("N")[..8]);
        var started = await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
            { StorageId = storageId, Name = "scan", WorkflowId = workflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" });
        var remediationId = Guid.NewGuid().ToString();
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // jsonb_set appends one remediation to the snapshot's Remediations array, with an empty
        // Configuration string and the enum values written as integers; WorkflowId is copied from
        // the row's own column.
        await Sql(db, "UPDATE scan_workflow_snapshots SET \"WorkflowSnapshot\" = jsonb_set(\"WorkflowSnapshot\", '{Remediations}', \"WorkflowSnapshot\"->'Remediations' || jsonb_build_array(jsonb_build_object("
            + $"'Id', '{remediationId}', 'WorkflowId', \"WorkflowId\", 'IsEnabled', true, 'Configuration', '', 'Type', {(int)RemediationType.BlockedFileRemediation}, 'HandlingType', {(int)RemediationHandlingType.Move}))) WHERE \"ScanId\" = $1", started.ScanId!);

        var sagaId = Guid.NewGuid().ToString();
        // The saga id is used as both Id and SagaId so the acknowledgement can be matched to this
        // publish.
        await fixture.Bus.Publish(new ReEncryptScanWorkflowSnapshotRemediationsEvent { Id = sagaId, SagaId = sagaId, NewKey = "key", TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ReEncryptWorkflowSnapshotRemediationsEvent));
        // Waits for the acknowledgement carrying this saga id and requires it to report success,
        // not just to arrive.
        Assert.True((await ServiceFixture.Next(fixture.Acknowledgements, a => a.SagaId == sagaId)).IsSuccess);

        await using var read = db.CreateCommand("SELECT \"WorkflowSnapshot_reencrypted_temp\" FROM scan_workflow_snapshots WHERE \"ScanId\" = $1");
        read.Parameters.Add(new NpgsqlParameter { Value = started.ScanId! });
        // The re-encrypted snapshot is read from the _reencrypted_temp column, and it must still
        // contain the remediation whose configuration was empty.
        Assert.Contains(remediationId, (string)(await read.ExecuteScalarAsync())!);
    }
}
