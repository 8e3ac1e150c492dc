using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.workflowmanager.service;
using Npgsql;
using Xunit;

namespace jalridex.mdss.workflowmanager.tests;

/// <summary>
/// A scan end to end: the programs started the README way (dotnet run --no-build, built beforehand) on the virtual host v025
/// (.ci/servers.sh), the database of POSTGRESQL_URL and Redis database 13, with the engine stand-in; a storage on a moto bucket
/// holding clean.txt, docs/eicar.com and docs/notes.txt is added through the storages service and scanned through the workflow manager,
/// and the default workflow keeps each file.
/// </summary>
public sealed class EndToEndScanTest : IAsyncLifetime
{
    private const string Moto = "http://127.0.0.1:5000";
    private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
    private static readonly UserInfo User = new() { UserId = "u", UserName = "u" };
    private readonly List<Process> _programs = [];
    private EventBus _bus = null!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Security.slnx"))) root = Path.GetDirectoryName(root)!;
        var engine = FreePort();
        var environment = new Dictionary<string, string>
        {
            ["RABBITMQ_URI"] = "amqp://guest:guest@127.0.0.1:5672/v025", ["CACHE_SERVICE_URI"] = "127.0.0.1:6379,defaultDatabase=13",
            ["POSTGRESQL_URL"] = Environment.GetEnvironmentVariable("POSTGRESQL_URL") ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres",
        };
        foreach (var (folder, arguments) in new[]
                 {
                     (root, $"--project stubs/ScanEngine -- {engine}"), (root, "--project 060_jalridexmdssstoragesservice"),
                     (root, "--project 061_jalridexmdssworkflowmanagerservi"), (root, "--project 037_jalridexmdssdiscoveryservice"),
                     (root, "--project 031_jalridexmdssdiscoveryamazonsdkse"), (Path.Combine(root, "021_jalridexmdcsscanningservice"), ""),
                     (root, "--project 012_jalridexmdcsjobdispatcher"), (root, "--project 055_jalridexmdss"), (root, "--project 052_JALRIDEXMDSSRemediationsAmazonSd")
                 })
        {
            var start = new ProcessStartInfo("dotnet", "run --no-build " + arguments) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var (name, value) in environment) start.Environment[name] = value;
            var program = Process.Start(start)!;
            program.OutputDataReceived += (_, _) => { };
            program.ErrorDataReceived += (_, _) => { };
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            _programs.Add(program);
        }

        _bus = await new EventBusFactory().CreateEventBus(new EventBusConfig { RabbitMqUri = new Uri(environment["RABBITMQ_URI"]) });
        _engineUrl = $"http://127.0.0.1:{engine}/";
    }

    private string _engineUrl = null!;

    [Fact]
    public async Task Storage_added_on_a_bucket_is_scanned_to_completion_with_the_test_virus_infected_and_its_statistics_stored()
    {
        var bucket = "e2e" + Guid.NewGuid().ToString("N");
        using (var s3 = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true }))
        {
            await s3.PutBucketAsync(bucket);
            foreach (var (key, body) in new[] { ("clean.txt", "clean"), ("docs/eicar.com", Eicar), ("docs/notes.txt", "notes") })
                await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = body });
        }

        var pool = await Rpc<AddScanPoolEvent, AddScanPoolRpcResponse>(new() { TenantId = null!, UserInfo = User, ScanPool = new AddScanPoolDto { Name = bucket, ScanPoolType = ScanInstanceTypeDto.MdCore } }, Direct("add_scan_pool", "scan_pool"));
        await Rpc<AddScanInstanceEvent, RpcResponse>(new() { TenantId = null!, UserInfo = User, ScanInstance = new AddScanInstanceDto { ScanPoolId = pool.ScanPoolId, Url = _engineUrl, ApiKey = "", ScanInstanceType = ScanInstanceTypeDto.MdCore } }, Direct("add_scan_instance", "scan_instance"));
        var group = await Rpc<AddGroupEvent, AddGroupRpcResponse>(new() { TenantId = null!, UserInfo = User, GroupInformation = new { Name = bucket, Description = "d", StorageIds = Array.Empty<string>() } }, Direct("add_group", "groups"));
        var credentials = JsonSerializer.Serialize(new { AccessKeyId = bucket, Secret = "testing", RegionEndpoint = "us-east-1", UsePathStyleAddressing = true, ServiceUrl = new { s3ServiceUrl = Moto } });
        var account = await Rpc<AddAccountEvent, AddAccountRpcResponse>(new()
            { TenantId = null!, UserInfo = User, AccountInformation = new { Name = bucket, Description = "d", Credentials = credentials, ProtocolType = 3, VendorType = 0, AutoDiscovery = false, GroupId = group.Group.Id } }, Direct("add_account", "accounts"));
        var storage = await Rpc<AddStorageEvent, AddStorageRpcResponse>(new()
        { TenantId = null!, UserInfo = User,
            StorageInformation = new
            {
                Name = bucket, Source = JsonSerializer.Serialize(new { BucketName = bucket, FolderLocation = "" }), StorageFunctionality = "{}", VendorType = 0, ProtocolType = 3,
                GroupId = group.Group.Id, AccountId = account.Account.Id, StorageStatus = new { StatusType = 0 }
            }
        }, Direct("add_storage", "storages"));
        var storageId = JsonDocument.Parse(storage.Storage).RootElement.GetProperty("Id").GetString()!;
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL") ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres");
        for (var i = 0; i < 60 && !Equals(await db.CreateCommand($"SELECT \"Status\" FROM storages WHERE \"Id\" = '{storageId}'").ExecuteScalarAsync(), (int)StorageStatusType.Operational); i++)
            await Task.Delay(1000);
        var workflow = await Rpc<AddWorkflowEvent, AddWorkflowRpcResponse>(new()
            { Workflow = new AddWorkflowDto { Name = bucket, ScanPoolId = pool.ScanPoolId, Rules = ["multiscan"], ScanProcessFlow = ScanProcessFlow.WithScanning }, UserInfo = User, TenantId = null! },
            WorkflowManagerEvents.GetOptions(nameof(AddWorkflowEvent)));

        var started = await Rpc<StartScanEvent, StartScanRpcResponse>(new()
        {
            StorageId = storageId, Name = bucket, WorkflowId = workflow.WorkflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = null!
        }, WorkflowManagerEvents.GetOptions(nameof(StartScanEvent)));
        ScanDto scan = null!;
        for (var i = 0; i < 150 && scan?.ScanningState != ScanningState.Completed; i++, await Task.Delay(2000))
            scan = (await Rpc<GetScanEvent, GetScanEventRpcResponse>(new() { Filter = new GetScanEventFilter { ScanId = [started.ScanId!] }, QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = null! },
                WorkflowManagerEvents.GetOptions(nameof(GetScanEvent)))).Scans!.Single();

        Assert.Equal((DiscoveryState.Completed, ScanningState.Completed), (scan.DiscoveryState, scan.ScanningState));
        var results = new Dictionary<string, int>();
        await using (var reader = await db.CreateCommand($"SELECT f.\"Path\", r.\"ScanAllResultI\" FROM files f JOIN scan_results r ON r.\"Id\" = f.\"ScanResultId\" WHERE f.\"ScanId\" = '{scan.Id}'").ExecuteReaderAsync())
            while (await reader.ReadAsync()) results[reader.GetString(0)] = reader.GetInt32(1);
        Assert.Equal(new Dictionary<string, int> { ["clean.txt"] = 0, ["docs/eicar.com"] = 1, ["docs/notes.txt"] = 0 }, results);
        var statistics = $"SELECT (SELECT sum(\"TotalFilesCount\") FROM daily_scan_caches WHERE \"ScanId\" = '{scan.Id}')::bigint, (SELECT count(*) FROM scan_workflow_snapshots_statistics s "
                         + $"JOIN scan_workflow_snapshots w ON w.\"Id\" = s.\"ScanWorkflowSnapshotId\" WHERE w.\"ScanId\" = '{scan.Id}')";
        Assert.Equal((3L, 1L), await Counts(db, statistics, (3, 1)));

        // The default workflow keeps each file: the keep of its verdict is applied by 055 and the S3 worker (052), none fails.
        var kept = $"SELECT count(*) FILTER (WHERE a.\"ObjectActionState\" = {(int)ObjectActionState.Applied}), count(*) FILTER (WHERE a.\"ObjectActionState\" = {(int)ObjectActionState.Error}) "
                   + $"FROM object_remediation_actions a JOIN files f ON f.\"Id\" = a.\"FileId\" WHERE f.\"ScanId\" = '{scan.Id}'";
        Assert.Equal((3L, 0L), await Counts(db, kept, (3, 0)));
    }

    /// <summary>The two counts a query answers, read again each second (for up to 30 s) until they are the expected ones.</summary>
    private static async Task<(long?, long)> Counts(NpgsqlDataSource db, string query, (long?, long) expected)
    {
        (long?, long) counts = default;
        for (var i = 0; i < 30 && counts != expected; i++, await Task.Delay(1000))
        {
            await using var reader = await db.CreateCommand(query).ExecuteReaderAsync();
            await reader.ReadAsync();
            counts = (reader.IsDBNull(0) ? null : reader.GetInt64(0), reader.GetInt64(1));
        }
        return counts;
    }

    private static EventBusOptions Direct(string routingKey, string exchange) => new(routingKey + "_queue", exchange, "direct", routingKey, new QueueOptions());

    /// <summary>An RPC to a program that may still be starting: asked again until it answers, and answered with success.</summary>
    private async Task<TResponse> Rpc<TEvent, TResponse>(TEvent message, EventBusOptions options) where TEvent : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var response = await _bus.PublishRpc<TEvent, TResponse>(message, options).WaitAsync(TimeSpan.FromSeconds(20));
                Assert.True(response.Result == RpcResponse.ResultType.Success, $"{typeof(TEvent).Name}: {response.ResponseKey} {response.ResponseMessage}");
                return response;
            }
            catch (TimeoutException) when (attempt < 15)
            {
            }
        }
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public Task DisposeAsync()
    {
        foreach (var program in _programs) program.Kill(entireProcessTree: true);
        return Task.CompletedTask;
    }

    // The scanning and storages services' requests, in the shapes those programs read (their types are internal to them).
    private sealed class AddScanPoolEvent : EventBusInternalLogMessage { public AddScanPoolDto ScanPool { get; init; } = null!; }
    private sealed class AddScanPoolRpcResponse : RpcResponse { public string ScanPoolId { get; set; } = null!; }
    private sealed class AddScanInstanceEvent : EventBusInternalLogMessage { public AddScanInstanceDto ScanInstance { get; init; } = null!; }
    private sealed class AddGroupEvent : EventBusInternalLogMessage { public object GroupInformation { get; init; } = null!; }
    private sealed class AddGroupRpcResponse : RpcResponse { public Entity Group { get; set; } = null!; }
    private sealed class AddAccountEvent : EventBusInternalLogMessage { public object AccountInformation { get; init; } = null!; }
    private sealed class AddAccountRpcResponse : RpcResponse { public Entity Account { get; set; } = null!; }
    private sealed class AddStorageEvent : EventBusInternalLogMessage { public object StorageInformation { get; init; } = null!; }
    private sealed class AddStorageRpcResponse : RpcResponse { public string Storage { get; set; } = null!; }
    private sealed class Entity { public string Id { get; set; } = null!; }
}
