using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Amazon.S3;
using Amazon.S3.Model;
using Azure.Storage;
using Azure.Storage.Blobs;
using Box.V2.Config;
using Box.V2.JWTAuth;
using Box.V2.Models;
using jalridex.mdcs.common;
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
/// and the default workflow keeps each file. The discovery workers of the other kinds (030, 032-036, 038 with the SMB agent stand-in)
/// run too, for the scan of a storage of each kind.
/// </summary>
public sealed class EndToEndScanTest : IAsyncLifetime
{
    private const string Moto = "http://127.0.0.1:5000";
    private const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
    private static readonly UserInfo User = new() { UserId = "u", UserName = "u" };
    private readonly List<Process> _programs = [];
    private EventBus _bus = null!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Security.slnx"))) root = Path.GetDirectoryName(root)!;
        var engine = FreePort();
        var agent = FreePort();
        _root = root;
        var environment = new Dictionary<string, string>
        {
            ["GRPC_SMB_DOWNLOADER_URL"] = $"http://127.0.0.1:{agent}", ["BOX_STUB_ROOT"] = _boxRoot,
            ["RABBITMQ_URI"] = "amqp://guest:guest@127.0.0.1:5672/v025", ["CACHE_SERVICE_URI"] = "127.0.0.1:6379,defaultDatabase=13",
            ["POSTGRESQL_URL"] = Environment.GetEnvironmentVariable("POSTGRESQL_URL") ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres",
        };
        foreach (var (folder, arguments) in new[]
                 {
                     (root, $"--project stubs/ScanEngine -- {engine}"), (root, "--project 060_jalridexmdssstoragesservice"),
                     (root, "--project 061_jalridexmdssworkflowmanagerservi"), (root, "--project 037_jalridexmdssdiscoveryservice"),
                     (root, "--project 031_jalridexmdssdiscoveryamazonsdkse"), (Path.Combine(root, "021_jalridexmdcsscanningservice"), ""),
                     (root, "--project 012_jalridexmdcsjobdispatcher"), (root, "--project 055_jalridexmdss"), (root, "--project 052_JALRIDEXMDSSRemediationsAmazonSd"),
                     (root, $"--project stubs/SmbAgent -- {agent}"), (root, "--project 030_jalridexmdssdiscoveryalibabaclou"), (root, "--project 032_jalridexmdssdiscoveryazureblobse"),
                     (root, "--project 033_jalridexmdssdiscoveryazurefiless"), (root, "--project 034_jalridexmdssdiscoveryboxservice"), (root, "--project 035_jalridexmdssdiscoverygooglecloud"),
                     (root, "--project 036_jalridexmdssdiscoveryonedriveser"), (root, "--project 038_jalridexmdssdiscoverysmbservice")
                 })
        {
            var start = new ProcessStartInfo("dotnet", "run --no-build " + arguments) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var (name, value) in environment) start.Environment[name] = value;
            var program = Process.Start(start)!;
            var log = new StreamWriter(Path.Combine(Path.GetTempPath(), $"e2e-{Environment.ProcessId}-" + (arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1) ?? "021").Replace('/', '-') + ".log")) { AutoFlush = true };
            program.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
            program.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            _programs.Add(program);
        }

        _bus = await new EventBusFactory().CreateEventBus(new EventBusConfig { RabbitMqUri = new Uri(environment["RABBITMQ_URI"]) });
        _engineUrl = $"http://127.0.0.1:{engine}/";
    }

    private string _engineUrl = null!;
    private string _root = null!;
    private readonly string _boxRoot = Path.Combine(Path.GetTempPath(), "e2e-box-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public async Task Storage_added_on_a_bucket_is_scanned_to_completion_with_the_test_virus_infected_and_its_statistics_stored()
    {
        var bucket = "e2e" + Guid.NewGuid().ToString("N");
        using (var s3 = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true }))
        {
            await s3.PutBucketAsync(bucket);
            foreach (var (key, body) in new[] { ("clean.txt", "clean"), ("docs/eicar.com", Eicar), ("docs/notes.txt", "notes"), ("empty/", "") })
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
        await Rpc<AddRemediationEvent, AddRemediationResponse>(new()
            { AddRemediationDto = new AddRemediationDto { WorkflowId = workflow.WorkflowId, IsEnabled = true, Configuration = "{\"Depth\":0}", Type = RemediationType.DeleteEmptyFolders, HandlingType = RemediationHandlingType.Delete }, UserInfo = User, TenantId = null! },
            WorkflowManagerEvents.GetOptions(nameof(AddRemediationEvent)));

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

        // The workflow's delete-empty-folders: discovery records the folders, 061 asks for it when the scan completes, 052 deletes the empty one.
        using var bucketClient = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true });
        var keys = new List<string>();
        for (var i = 0; i < 30 && (i == 0 || keys.Contains("empty/")); i++, await Task.Delay(1000))
            keys = (await bucketClient.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket })).S3Objects.Select(o => o.Key).ToList();
        Assert.Equal(["clean.txt", "docs/eicar.com", "docs/notes.txt"], keys.Order());
    }

    [Fact]
    public async Task Storages_of_every_kind_are_scanned_with_the_test_virus_infected_and_a_reprocessed_file_is_rescanned_under_its_own_id()
    {
        var name = "k" + Guid.NewGuid().ToString("N")[..12];
        var local = Path.Combine(_root, ".local");
        var files = new[] { ("clean.txt", "clean"), ("docs/eicar.com", Eicar), ("docs/notes.txt", "notes") };
        void Write(string folder)
        {
            foreach (var (file, body) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file))!);
                File.WriteAllText(Path.Combine(folder, file), body);
            }
        }

        using (var s3 = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true }))
        {
            await s3.PutBucketAsync(name);
            foreach (var (key, body) in files) await s3.PutObjectAsync(new PutObjectRequest { BucketName = name, Key = key, ContentBody = body });
        }
        var container = new BlobContainerClient(new Uri(string.Format(Environment.GetEnvironmentVariable("AZURE_BLOB_ENDPOINT") ?? "https://127.0.0.1:10000/{0}", "devstoreaccount1") + "/" + name),
            new StorageSharedKeyCredential("devstoreaccount1", AzuriteKey));
        await container.CreateAsync();
        foreach (var (file, body) in files) await container.UploadBlobAsync(file, BinaryData.FromString(body));
        Write(Path.Combine(local, "azurefiles", "devstoreaccount1", name));
        Write(Path.Combine(local, "gcs", name));
        Write(Path.Combine(Environment.GetEnvironmentVariable("ALIBABA_OSS_ROOT") ?? Path.Combine(local, "oss"), name));
        Write(Path.Combine(local, "graph", name + "@local.test"));
        Write(Path.Combine(local, "smb", "share", name));
        Environment.SetEnvironmentVariable("BOX_STUB_ROOT", _boxRoot);
        Directory.CreateDirectory(Path.Combine(_boxRoot, "ent1", "users"));
        File.WriteAllText(Path.Combine(_boxRoot, "ent1", "users", "u1.json"), """{"id":"u1","type":"user","name":"Alice","login":"alice@example.com","status":"active"}""");
        var auth = new BoxJWTAuth(new BoxConfig("cid", "secret", "ent1", "key", "pw", "kid"));
        var box = auth.UserClient(auth.UserToken("u1"), "u1");
        var boxFolder = await box.FoldersManager.CreateAsync(new BoxFolderRequest { Name = name, Parent = new BoxRequestEntity { Id = "0" } });
        var boxDocs = await box.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "docs", Parent = new BoxRequestEntity { Id = boxFolder.Id } });
        foreach (var (file, body) in files)
            await box.FilesManager.UploadAsync(new BoxFileRequest { Name = Path.GetFileName(file), Parent = new BoxRequestEntity { Id = file.Contains('/') ? boxDocs.Id : boxFolder.Id } }, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body)));

        var aes = new ManagedAesFactory().CreateManagedAes();
        var kinds = new (StorageProtocolType Protocol, object Credentials, object Source)[]
        {
            (StorageProtocolType.AwsSdk, new { AccessKeyId = name, Secret = "testing", RegionEndpoint = "us-east-1", UsePathStyleAddressing = true, ServiceUrl = new { s3ServiceUrl = Moto } }, new { BucketName = name, FolderLocation = "" }),
            (StorageProtocolType.AzureBlobSdk, new { TenantId = "local-tenant", ClientId = "local-client", ClientSecret = aes.EncryptUtf8ToBase64("local-secret"), StorageAccount = "devstoreaccount1" }, new { Container = name }),
            (StorageProtocolType.AzureFilesSdk, new { AccountName = "devstoreaccount1", AccountKey = AzuriteKey }, new { ShareName = name, FolderLocation = "" }),
            (StorageProtocolType.GoogleCloudSdk, new { Json = File.ReadAllText(Path.Combine(local, "gcs-service-account.json")), UseAdc = false }, new { BucketName = name, FolderLocation = "" }),
            (StorageProtocolType.AlibabaCloudSdk, new { AccessKeyId = "local-access-key", AccessKeySecret = "local-access-secret", Endpoint = "oss-local" }, new { BucketName = name, FolderLocation = "" }),
            (StorageProtocolType.BoxSdk, new { ClientId = "cid", ClientSecret = aes.EncryptUtf8ToBase64("secret"), EnterpriseId = "ent1", PrivateKey = aes.EncryptUtf8ToBase64("key"),
                JwtPrivateKeyPassword = aes.EncryptUtf8ToBase64("pw"), JwtPublicKeyId = "kid" }, new { UserId = "u1", FolderPath = name }),
            (StorageProtocolType.GraphSdk, new { TenantId = "local-tenant", ClientId = "local-client", ClientSecret = aes.EncryptUtf8ToBase64("local-secret") }, new { Group = "" }),
            (StorageProtocolType.Smb, new { Host = "127.0.0.1", Port = "445", User = "root", Secret = "mdss" }, new { SharePath = "mdss/" + name })
        };

        var pool = await Rpc<AddScanPoolEvent, AddScanPoolRpcResponse>(new() { TenantId = null!, UserInfo = User, ScanPool = new AddScanPoolDto { Name = name, ScanPoolType = ScanInstanceTypeDto.MdCore } }, Direct("add_scan_pool", "scan_pool"));
        await Rpc<AddScanInstanceEvent, RpcResponse>(new() { TenantId = null!, UserInfo = User, ScanInstance = new AddScanInstanceDto { ScanPoolId = pool.ScanPoolId, Url = _engineUrl, ApiKey = "", ScanInstanceType = ScanInstanceTypeDto.MdCore } }, Direct("add_scan_instance", "scan_instance"));
        var group = await Rpc<AddGroupEvent, AddGroupRpcResponse>(new() { TenantId = null!, UserInfo = User, GroupInformation = new { Name = name, Description = "d", StorageIds = Array.Empty<string>() } }, Direct("add_group", "groups"));
        var storageIds = new List<string>();
        foreach (var (protocol, credentials, source) in kinds)
        {
            var account = await Rpc<AddAccountEvent, AddAccountRpcResponse>(new()
            {
                TenantId = null!, UserInfo = User,
                AccountInformation = new { Name = name + protocol, Description = "d", Credentials = JsonSerializer.Serialize(credentials), ProtocolType = (int)protocol, VendorType = 0, AutoDiscovery = false, GroupId = group.Group.Id }
            }, Direct("add_account", "accounts"), response => response.Account is not null); // an earlier run's account of the same stand-in credentials is reused
            var storage = await Rpc<AddStorageEvent, AddStorageRpcResponse>(new()
            {
                TenantId = null!, UserInfo = User,
                StorageInformation = new
                {
                    Name = name + protocol, Source = JsonSerializer.Serialize(source), StorageFunctionality = "{}", VendorType = 0, ProtocolType = (int)protocol,
                    GroupId = group.Group.Id, AccountId = account.Account.Id, StorageStatus = new { StatusType = 0 }
                }
            }, Direct("add_storage", "storages"));
            storageIds.Add(JsonDocument.Parse(storage.Storage).RootElement.GetProperty("Id").GetString()!);
        }

        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL") ?? "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres");
        var states = new List<int>();
        for (var i = 0; i < 90 && (states.Count < kinds.Length || states.Any(state => state != (int)StorageStatusType.Operational)); i++, await Task.Delay(1000))
        {
            states.Clear();
            foreach (var id in storageIds) states.Add((int)(await db.CreateCommand($"SELECT \"Status\" FROM storages WHERE \"Id\" = '{id}'").ExecuteScalarAsync())!);
        }
        Assert.All(states, state => Assert.Equal((int)StorageStatusType.Operational, state));
        var workflow = await Rpc<AddWorkflowEvent, AddWorkflowRpcResponse>(new()
            { Workflow = new AddWorkflowDto { Name = name, ScanPoolId = pool.ScanPoolId, Rules = ["multiscan"], ScanProcessFlow = ScanProcessFlow.WithScanning }, UserInfo = User, TenantId = null! },
            WorkflowManagerEvents.GetOptions(nameof(AddWorkflowEvent)));
        // Without its default keeps, each scanned file is done without a remediation worker (each worker's own tests cover its kind).
        var remediations = new List<string>();
        await using (var reader = await db.CreateCommand($"SELECT \"Id\" FROM remediations WHERE \"WorkflowId\" = '{workflow.WorkflowId}'").ExecuteReaderAsync())
            while (await reader.ReadAsync()) remediations.Add(reader.GetString(0));
        foreach (var remediation in remediations)
            await Rpc<DeleteRemediationEvent, RpcResponse>(new() { RemediationId = remediation, UserInfo = User, TenantId = null! }, WorkflowManagerEvents.GetOptions(nameof(DeleteRemediationEvent)));
        var scanIds = new List<string>();
        foreach (var storageId in storageIds)
            scanIds.Add((await Rpc<StartScanEvent, StartScanRpcResponse>(new()
            {
                StorageId = storageId, Name = name, WorkflowId = workflow.WorkflowId, ScanType = ScanType.Instant, ScanConfigDto = new ScanConfigDto(), UserInfo = User, TenantId = null!
            }, WorkflowManagerEvents.GetOptions(nameof(StartScanEvent)))).ScanId!);
        await Completed(scanIds);

        // Each storage's own three files (the Graph stand-in's other drives aside): the test virus infected, the others clean.
        async Task<Dictionary<string, (string Id, string Result, int Verdict)>> Files(string scanId)
        {
            var found = new Dictionary<string, (string, string, int)>();
            await using var reader = await db.CreateCommand($"SELECT f.\"Path\", f.\"Id\", r.\"Id\", r.\"ScanAllResultI\" FROM files f JOIN scan_results r ON r.\"Id\" = f.\"ScanResultId\" WHERE f.\"ScanId\" = '{scanId}'").ExecuteReaderAsync();
            while (await reader.ReadAsync())
                if (scanId != scanIds[6] || reader.GetString(0).Contains(name)) found[Path.GetFileName(reader.GetString(0))] = (reader.GetString(1), reader.GetString(2), reader.GetInt32(3));
            return found;
        }
        var scanned = new List<Dictionary<string, (string Id, string Result, int Verdict)>>();
        foreach (var scanId in scanIds) scanned.Add(await Files(scanId));
        Assert.All(scanned, found => Assert.Equal(new Dictionary<string, int> { ["clean.txt"] = 0, ["eicar.com"] = 1, ["notes.txt"] = 0 }, found.ToDictionary(f => f.Key, f => f.Value.Verdict)));

        // An on-demand reprocess of one file of each storage scans that file again under its own id.
        for (var i = 0; i < kinds.Length; i++)
            await Rpc<OnDemandReprocessEvent, RpcResponse>(new()
            {
                ScanId = scanIds[i], WorkflowId = workflow.WorkflowId, StorageProtocolType = (jalridex.mdss.core.infrastructure.StorageProtocolType)kinds[i].Protocol,
                ReprocessType = OnDemandReprocessType.MultiSelectFileReprocess, FileIds = [scanned[i]["notes.txt"].Id], UserInfo = User, TenantId = null!
            }, WorkflowManagerEvents.GetOptions(nameof(OnDemandReprocessEvent)));
        var rescanned = new List<string>();
        for (var attempt = 0; attempt < 90 && rescanned.Count < kinds.Length; attempt++, await Task.Delay(2000))
        {
            rescanned.Clear();
            for (var i = 0; i < kinds.Length; i++)
            {
                var found = await Files(scanIds[i]);
                if (found.Count == 3 && found["notes.txt"].Id == scanned[i]["notes.txt"].Id && found["notes.txt"].Result != scanned[i]["notes.txt"].Result && found["notes.txt"].Verdict == 0)
                    rescanned.Add(kinds[i].Protocol.ToString());
            }
        }
        Assert.Equal(kinds.Select(k => k.Protocol.ToString()), rescanned);
    }

    private async Task Completed(IEnumerable<string> scanIds)
    {
        var scans = new List<ScanDto>();
        for (var i = 0; i < 150 && (scans.Count == 0 || scans.Any(scan => scan.ScanningState != ScanningState.Completed)); i++, await Task.Delay(2000))
            scans = (await Rpc<GetScanEvent, GetScanEventRpcResponse>(new() { Filter = new GetScanEventFilter { ScanId = scanIds.ToList() }, QueryToCall = GetScanQueryToCall.GetByEventFilter, TenantId = null! },
                WorkflowManagerEvents.GetOptions(nameof(GetScanEvent)))).Scans!.ToList();
        Assert.All(scans, scan => Assert.Equal((DiscoveryState.Completed, ScanningState.Completed), (scan.DiscoveryState, scan.ScanningState)));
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

    /// <summary>An RPC to a program that may still be starting: asked again until it answers, and answered with success (or as accepted).</summary>
    private async Task<TResponse> Rpc<TEvent, TResponse>(TEvent message, EventBusOptions options, Func<TResponse, bool>? accepted = null) where TEvent : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var response = await _bus.PublishRpc<TEvent, TResponse>(message, options).WaitAsync(TimeSpan.FromSeconds(20));
                Assert.True(response.Result == RpcResponse.ResultType.Success || accepted?.Invoke(response) == true, $"{typeof(TEvent).Name}: {response.ResponseKey} {response.ResponseMessage}");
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
