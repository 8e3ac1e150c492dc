/*
 * Shared parts of the test class: the fixture injected once per class through IClassFixture, the
 * test user, and the AddWorkflow, AddStorage and AddBlockedFileRemediation helpers. The tests
 * cover workflow and remediation CRUD, snapshot lookup, scan start and stop, scheduled-scan
 * queries, scan pool validation errors, the re-encryption steps and the object identity cleanup
 * job. Most calls go through fixture.Rpc, while a few use fixture.Bus.PublishRpc or Publish with
 * WorkflowManagerEvents.GetOptions choosing the queue. One-way events are checked by waiting on
 * the fixture's Discoveries, Acknowledgements or Completions through ServiceFixture.Next. Tests
 * share one database and cache, so each uses fresh GUID-based ids and filters results to them.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.workflowmanager.service;
using Npgsql;
using Xunit;

namespace jalridex.mdss.workflowmanager.tests;

public sealed partial class WorkflowManagerJobTests(ServiceFixture fixture) : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// Every request is sent as this user with an empty TenantId.
    /// </summary>
    private static readonly UserInfo User = new() { UserId = "u1", UserName = "tester" };

    /// <summary>
    /// Adds a MetadataCustomsScan workflow whose scan pool id is built from its name, so each
    /// workflow gets its own pool id. Success is asserted, so callers always get a usable id.
    /// </summary>
    private async Task<string> AddWorkflow(string name)
    {
        var added = await fixture.Rpc<AddWorkflowEvent, AddWorkflowRpcResponse>(new AddWorkflowEvent
        {
            Workflow = new AddWorkflowDto { Name = name, ScanPoolId = "pool-" + name, Rules = ["rule"], ScanProcessFlow = ScanProcessFlow.MetadataCustomsScan },
            UserInfo = User, TenantId = ""
        });
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);
        return added.WorkflowId;
    }

    [Fact]
    public async Task Workflow_is_added_read_back_updated_and_deleted()
    {
        var name = "wf-" + Guid.NewGuid().ToString("N")[..8];
        await AddWorkflow(name + "-kept"); // the last workflow is never deleted, so on a new database it needs a second one
        var id = await AddWorkflow(name);

        var read = await fixture.Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
            { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = id }, TenantId = "" });
        Assert.Equal(name, read.Workflow.Name);

        var updated = await fixture.Rpc<UpdateWorkflowEvent, UpdateWorkflowRpcResponse>(new UpdateWorkflowEvent
            { WorkflowId = id, Workflow = new UpdateWorkflowDto { Name = name + "-x" }, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);
        read = await fixture.Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
            { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = id }, TenantId = "" });
        Assert.Equal(name + "-x", read.Workflow.Name);

        // The delete can succeed because the "-kept" workflow keeps this one from being the last.
        var deleted = await fixture.Rpc<DeleteWorkflowEvent, DeleteWorkflowRpcResponse>(new DeleteWorkflowEvent
            { WorkflowId = id, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
    }
}

public sealed partial class WorkflowManagerJobTests
{
    /// <summary>
    /// Adds an enabled BlockedFileRemediation with the given configuration JSON and handling type.
    /// The response is returned unchecked, so callers can assert either success or a refusal key.
    /// </summary>
    private Task<AddRemediationResponse> AddBlockedFileRemediation(string workflowId, string configuration, RemediationHandlingType handlingType) =>
        fixture.Rpc<AddRemediationEvent, AddRemediationResponse>(new AddRemediationEvent
        {
            AddRemediationDto = new AddRemediationDto
            {
                WorkflowId = workflowId, IsEnabled = true, Configuration = configuration,
                Type = RemediationType.BlockedFileRemediation, HandlingType = handlingType
            },
            UserInfo = User, TenantId = ""
        });

    [Fact]
    public async Task Remediation_config_is_added_read_updated_and_deleted()
    {
        var workflowId = await AddWorkflow("rem-" + Guid.NewGuid().ToString("N")[..8]);
        // An empty JSON object is accepted as the configuration for Delete handling.
        var added = await AddBlockedFileRemediation(workflowId, "{}", RemediationHandlingType.Delete);
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);

        var read = await fixture.Rpc<GetRemediationsEvent, GetRemediationsResponse>(new GetRemediationsEvent
            { QueryType = GetRemediationQueryType.ByWorkflowId, WorkflowId = workflowId, TenantId = "" });
        // Filtering by type picks the remediation added here, and Single fails if there are none
        // or several.
        var remediation = Assert.Single(read.Entries!, r => r.Type == RemediationType.BlockedFileRemediation);

        var updated = await fixture.Rpc<UpdateRemediationEvent, UpdateRemediationResponse>(new UpdateRemediationEvent
            { RemediationId = remediation.Id, UpdateRemediationDto = new UpdateRemediationDto { IsEnabled = false }, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);

        var deleted = await fixture.Rpc<DeleteRemediationEvent, DeleteRemediationResponse>(new DeleteRemediationEvent
            { RemediationId = remediation.Id, UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
    }

    [Fact]
    public async Task Unknown_scan_workflow_snapshot_is_not_found()
    {
        // Sends through PublishRpc with the queue named by a literal string. A random snapshot id
        // must give a non-success reply that carries no snapshot.
        var response = await fixture.Bus.PublishRpc<GetScanWorkflowSnapshotByIdEvent, GetScanWorkflowSnapshotByIdRpcResponse>(
            new GetScanWorkflowSnapshotByIdEvent { ScanWorkflowSnapshotId = Guid.NewGuid().ToString(), TenantId = "" },
            WorkflowManagerEvents.GetOptions("GetScanWorkflowSnapshotEvent"));
        Assert.NotEqual(RpcResponse.ResultType.Success, response.Result);
        Assert.Null(response.ScanWorkflowSnapshot);
    }

    /// <summary>
    /// Registers an operational storage of the given protocol under a new GUID, named after that
    /// protocol. No scan is created.
    /// </summary>
    private string AddStorage(StorageProtocolType protocolType)
    {
        var storageId = Guid.NewGuid().ToString();
        fixture.Storages[storageId] = new NewStorage
        {
            Id = storageId, Name = protocolType.ToString(), AccountId = "acc", StorageType = new NewStorageType { ProtocolType = protocolType },
            StorageStatus = new NewStorageStatus { StatusType = StorageStatusType.Operational }
        };
        return storageId;
    }

    [Fact]
    public async Task Scan_is_started_read_and_stopped()
    {
        var storageId = AddStorage(StorageProtocolType.Smb);
        var workflowId = await AddWorkflow("scan-" + Guid.NewGuid().ToString("N")[..8]);

        // The storage id is a fresh GUID the fixture doesn't know, and ScanType is left at its
        // default, so the start must be refused.
        var unknown = await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
            { StorageId = Guid.NewGuid().ToString(), Name = "scan", WorkflowId = workflowId, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" });
        Assert.NotEqual(RpcResponse.ResultType.Success, unknown.Result);

        var started = await fixture.Rpc<StartScanEvent, StartScanRpcResponse>(new StartScanEvent
            { StorageId = storageId, Name = "scan", WorkflowId = workflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Success, started.Result);
        // Waits for the discovery request for this scan, so the stop is sent only once the scan is
        // under way.
        await ServiceFixture.Next(fixture.Discoveries, d => d.ScanId == started.ScanId);

        await fixture.Bus.Publish(new StopScanEvent { ScanId = started.ScanId!, UserInfo = User, TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StopScan));
        // The stop is one-way, so the loop polls until the state is Cancelled, at most 50 tries
        // 200 ms apart.
        for (var i = 0; ; i++)
        {
            var scans = await fixture.Rpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
                { Filter = new GetScanEventFilter { ScanId = [started.ScanId!] }, QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = "" });
            if (Assert.Single(scans.Scans!).ScanningState == ScanningState.Cancelled) break;
            Assert.True(i < 50, "scan was not stopped");
            await Task.Delay(200);
        }
    }

    [Fact]
    public async Task Scheduled_scans_are_queried_by_filter()
    {
        var response = await fixture.Bus.PublishRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>(
            new ScheduledScanDbQueryEvent { Filter = new GetScheduledScanEventFilter { StorageId = Guid.NewGuid().ToString() }, QueryToCall = GetScheduledScanQueryToCall.GetByEventFilter, TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.GetScheduledScanQueryDb));
        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        // A random storage id has no scheduled scans, so the query succeeds with an empty list.
        Assert.Empty(response.ScheduledScans);
    }

    [Fact]
    public async Task Scan_pool_validation_with_an_unreadable_payload_returns_the_error_reply()
    {
        var response = await fixture.Rpc<WorkflowValidationScanPoolEvent, WorkflowValidationScanPoolRpcResponse>(new WorkflowValidationScanPoolEvent
            { OperationType = ValidatedEventOperationType.Delete, ScanPoolEvent = "not json", UserInfo = User, TenantId = "" });
        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
        Assert.Equal("REST_API_MSG_AN_ERROR_OCCURRED", response.ResponseKey);
    }

    [Fact]
    public async Task Re_encryption_step_is_acknowledged()
    {
        // Id and SagaId share one GUID, and the acknowledgement is matched by SagaId.
        var sagaId = Guid.NewGuid().ToString();
        await fixture.Bus.Publish(new ReEncryptAccountScanWorkflowSnapshotsEvent { Id = sagaId, SagaId = sagaId, NewKey = "key", TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ReEncryptAccountWorkflowSnapshotsEvent));

        var ack = await ServiceFixture.Next(fixture.Acknowledgements, a => a.SagaId == sagaId);
        Assert.True(ack.IsSuccess);
    }

    [Fact]
    public async Task Re_encryption_of_remediations_is_acknowledged_for_a_workflow_holding_a_move()
    {
        // The step reads every Move and Copy row; those an earlier checkout left are encrypted under its own pass-phrase.
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        await using (var delete = db.CreateCommand("DELETE FROM remediations WHERE \"HandlingType\" = ANY($1)"))
        {
            // HandlingType is stored as an integer, so the two enum values go in as one int array
            // matched through ANY($1).
            delete.Parameters.Add(new NpgsqlParameter { Value = new[] { (int)RemediationHandlingType.Move, (int)RemediationHandlingType.Copy } });
            await delete.ExecuteNonQueryAsync();
        }
        var storageId = AddStorage(StorageProtocolType.AwsSdk);
        var workflowId = await AddWorkflow("reenc-" + Guid.NewGuid().ToString("N")[..8]);
        // The Move configuration is a JSON array with one destination naming the AwsSdk storage:
        // [{"DestinationStorageId":"<id>"}].
        var added = await AddBlockedFileRemediation(workflowId, $"[{{\"DestinationStorageId\":\"{storageId}\"}}]", RemediationHandlingType.Move);
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);
        // The read caches the workflow with its Move's credentials under the old key.
        await fixture.Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
            { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = workflowId }, TenantId = "" });

        var sagaId = Guid.NewGuid().ToString();
        await fixture.Bus.Publish(new ReEncryptAccountRemediationsEvent { Id = sagaId, SagaId = sagaId, NewKey = "key", TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ReEncryptAccountRemediationsEvent));

        var ack = await ServiceFixture.Next(fixture.Acknowledgements, a => a.SagaId == sagaId);
        // The error message is shown if the acknowledgement reports failure.
        Assert.True(ack.IsSuccess, ack.ErrorMessage);
        // Connects to the cache server directly. The test expects the step to have removed the
        // "Workflow-" entry for this workflow.
        using var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(jalridex.mdss.caching.CacheServerSettings.GetCacheConnectionString());
        Assert.False(await redis.GetDatabase().KeyExistsAsync("Workflow-" + workflowId));
    }

    [Fact]
    public async Task Object_identity_cleanup_job_reports_its_completion()
    {
        var jobId = Guid.NewGuid().ToString();
        // The job name comes from WorkflowManagerJobDefinitions with an empty JSON payload, and
        // the completion is matched by JobId.
        await fixture.Bus.Publish(new ExecuteScheduledJobEvent
            { JobId = jobId, JobName = WorkflowManagerJobDefinitions.ObjectIdentityCleanupJobName, Payload = "{}", TenantId = "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ExecuteObjectIdentityCleanupJob));

        // The error message is shown if the completion reports failure.
        var completion = await ServiceFixture.Next(fixture.Completions, c => c.JobId == jobId);
        Assert.True(completion.IsSuccess, completion.ErrorMessage);
    }
}
