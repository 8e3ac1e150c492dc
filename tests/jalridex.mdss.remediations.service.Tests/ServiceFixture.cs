using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.core.events;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations.service;
using Microsoft.EntityFrameworkCore;
using Xunit;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdss.remediations.tests;

/// <summary>
/// Starts the remediations service (its own Program and registrations) against the local servers
/// (.ci/servers.sh) and talks to it over RabbitMQ. It answers the scan, storage, account and
/// workflow look-ups that the scan, storages and workflow services would answer, from the objects
/// the tests put in <see cref="Scans"/> etc., and collects what the service sends to the SMB
/// protocol worker and to the post-processing queue. The bus is never disposed: closing its
/// connection ends the process by design.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private static readonly EventBusFactory Factory = new();
    private Process? _service;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentDictionary<string, ScanDto> Scans { get; } = new();
    public ConcurrentDictionary<string, NewStorage> Storages { get; } = new();
    public ConcurrentDictionary<string, WorkflowDto> Workflows { get; } = new();
    public ConcurrentQueue<RemediationActionStartEvent> Started { get; } = new();
    public ConcurrentQueue<FilePostProcessedEvent> PostProcessed { get; } = new();
    public ConcurrentQueue<DeleteFoldersSpecificEvent> FolderDeletes { get; } = new();
    public ConcurrentQueue<RemediationActionPostProcessRpcEvent> PostProcesses { get; } = new();

    public async Task InitializeAsync()
    {
        Default("POSTGRESQL_URL", "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres");
        // Its own RabbitMQ virtual host (made by .ci/servers.sh): 059 and 050 declare the "storages" exchange differently.
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v055");
        var dir = AppContext.BaseDirectory;
        _service = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.remediations.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = TextWriter.Synchronized(new StreamWriter(Path.Combine(Path.GetTempPath(), "remediations-service-test.log")) { AutoFlush = true });
        _service.OutputDataReceived += (_, e) => log.WriteLine(e.Data);
        _service.ErrorDataReceived += (_, e) => log.WriteLine(e.Data);
        _service.BeginOutputReadLine();
        _service.BeginErrorReadLine();

        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.SubscribeRpc<GetScanEvent, GetScanEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.GetScan),
            (e, _) => Task.FromResult(new GetScanEventRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                Scans = e.Filter.ScanId!.Where(Scans.ContainsKey).Select(id => Scans[id]).ToList()
            }));
        await Bus.SubscribeRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(RemediationsEvents.GetOptions(nameof(StorageDbQueryEvent)),
            (e, _) => Task.FromResult(Storages.TryGetValue(e.Content!.Value.GetProperty("StorageId").GetString()!, out var storage)
                ? new StorageDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonSerializer.SerializeToElement(storage) }
                : new StorageDbQueryRpcResponse { Result = RpcResponse.ResultType.Error }));
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (e, _) => Task.FromResult(new AccountDbQueryRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                Content = JsonSerializer.SerializeToElement(new AccountDto { Id = e.Content!.Value.GetProperty("AccountId").GetString()! })
            }));
        await Bus.SubscribeRpc<GetSingleWorkflowRpcEvent, GetSingleWorkflowResponse>(RemediationsEvents.GetOptions(RemediationsEvents.GetSingleWorkflow),
            (e, _) => Task.FromResult(new GetSingleWorkflowResponse
            {
                Result = RpcResponse.ResultType.Success,
                Workflow = Workflows.GetValueOrDefault(e.SingleWorkflowFilter.WorkflowId)!
            }));
        await Bus.SubscribeRpc<GetSingleScanInstanceRpcEvent, GetSingleScanInstanceResponse>(RemediationsEvents.GetOptions(RemediationsEvents.GetSingleScanInstance),
            (e, _) => Task.FromResult(new GetSingleScanInstanceResponse
            {
                Result = RpcResponse.ResultType.Success,
                ScanInstance = new ScanInstanceDto { Id = e.SingleScanInstanceFilter.ScanInstanceId, ScanPoolId = "pool", Url = "http://127.0.0.1:8008" }
            }));
        await Bus.Subscribe<RemediationActionStartEvent>(
            RemediationsEvents.GetDirectEventBusOptions("remediation_action_start_Smb_queue", RemediationsEvents.RemediationToRemediationsSdkExchange, "remediation_action_start_Smb"),
            (e, _) => { Started.Enqueue(e); return Task.CompletedTask; });
        await Bus.SubscribeRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(
            RemediationsEvents.GetDirectEventBusOptions("delete_folders_specific_Smb_queue", RemediationsEvents.RemediationToRemediationsSdkExchange, "delete_folders_specific_Smb"),
            (e, _) => { FolderDeletes.Enqueue(e); return Task.FromResult(e.FolderPaths.Contains("/refused")
                ? new DeleteFoldersSpecificRpcResponse { Result = RpcResponse.ResultType.Failed, SuccessfullyDeletedFolders = [] }
                : new DeleteFoldersSpecificRpcResponse { Result = RpcResponse.ResultType.Success, SuccessfullyDeletedFolders = e.FolderPaths }); });
        await Bus.SubscribeRpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(SmbRpc(RemediationsEvents.GetObjectInformationRoutingKeyPrefix),
            (_, _) => Task.FromResult(new GetObjectInformationResponse
            {
                Result = RpcResponse.ResultType.Success, ObjectNameWithFolderStructure = "a.txt",
                DownloadObjectInformation = new RestDownloadObjectInformation(new Uri("http://127.0.0.1/a.txt"))
            }));
        await Bus.SubscribeRpc<RemediationActionPreProcessRpcEvent, RemediationActionPreProcessRpcResponse>(SmbRpc(RemediationsEvents.RemediationActionPreProcessRoutingKeyPrefix),
            (_, _) => Task.FromResult(RemediationActionPreProcessRpcResponse.CreateRemediationActionPreProcessRpcSuccessResponse()));
        await Bus.SubscribeRpc<RemediationActionPostProcessRpcEvent, RemediationActionPostProcessRpcResponse>(SmbRpc(RemediationsEvents.RemediationActionPostProcessRoutingKeyPrefix),
            (e, _) => { PostProcesses.Enqueue(e); return Task.FromResult(RemediationActionPostProcessRpcResponse.CreateRemediationActionPostProcessRpcSuccessResponse()); });
        await Bus.Subscribe<FilePostProcessedEvent>(jalridex.mdss.eventbus.Events.GetOptions(nameof(FilePostProcessedEvent)),
            (e, _) => { PostProcessed.Enqueue(e); return Task.CompletedTask; });

        await using var files = Files();
        await files.Database.EnsureSchemaAsync();
        // The service is up once it answers the object-identity RPC.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await Bus.PublishRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(
                        new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest, "{}", MessagePriority.High) { TenantId = "" },
                        RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc))
                    .WaitAsync(TimeSpan.FromSeconds(5));
                return;
            }
            catch (TimeoutException) when (attempt < 30 && !_service.HasExited)
            {
            }
        }
    }

    private static readonly Lazy<Npgsql.NpgsqlDataSource> DataSource = new(() => DataSourceBuilder.BuildContextDataSource(1, 5));

    public static FilesDbContext Files()
    {
        var tenant = new TenantProvider();
        tenant.SetTenantId("");
        return new FilesDbContext(new DbContextOptionsBuilder<FilesDbContext>()
            .UseNpgsql(DataSource.Value).Options, tenant);
    }

    /// <summary>
    /// Stores a scanned file of a new scan on an SMB storage, with the engine's verdict, under a
    /// workflow holding the given remediations; returns the file id.
    /// </summary>
    public async Task<string> AddScannedFile(string verdict, params RemediationDto[] remediations)
    {
        var id = Guid.NewGuid().ToString("N");
        var workflow = new WorkflowDto
        {
            Id = "wf" + id, Name = "wf", IsIdentityScanningEnabled = false, Filters = new FiltersDto(),
            FileDefinition = new FileDefinitionDto { BlockingStrategy = FileBlockingStrategy.Strict, ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyDto() },
            Remediations = remediations.Select(r => { r.Configuration ??= "{}"; return r; }).ToList()
        };
        Workflows[workflow.Id] = workflow;
        Scans["scan" + id] = new ScanDto { Id = "scan" + id, StorageId = "st" + id, WorkflowId = workflow.Id, ScanningState = ScanningState.Running, Priority = MessagePriority.High };
        AddStorage("st" + id);

        await using var files = Files();
        var now = DateTime.UtcNow;
        files.ObjectIdentity.Add(new ObjectIdentity
        {
            Id = "oi" + id, StorageId = "st" + id, LastModifiedTime = now, StorageObjectHash = "h", Path = "/a.txt",
            ProcessingType = jalridex.mdss.core.infrastructure.ProcessingType.OnDemand, Type = jalridex.mdss.core.infrastructure.ObjectIdentityType.Original, ObjectIdentityHash = "oih" + id,
            CreatedAt = now, LastUpdated = now, TenantId = ""
        });
        files.CoreEnginesInformation.Add(new CoreEnginesInformation { CoreEnginesHash = "e" + id, TenantId = "", CreatedAt = now, LastUpdated = now });
        files.ScanResults.Add(new CoreScanResult
        {
            Id = "sr" + id, CoreScanResult = "{\"data_id\":\"d" + id + "\",\"file_info\":{\"sha256\":\"00\"},\"scan_results\":{\"scan_all_result_i\":"
                             + (verdict == "Blocked" ? 1 : 0) + ",\"total_avs\":1,\"scan_details\":{}},\"process_info\":{\"result\":\"" + verdict + "\"}}",
            ResultI = verdict == "Blocked" ? ResultI.Blocked : ResultI.Allowed, ScanAllResultI = 0, CoreEnginesHash = "e" + id,
            ObjectIdentityId = "oi" + id, ObjectIdentityHash = "oih" + id, CreatedAt = now, LastUpdated = now, TenantId = ""
        });
        files.Files.Add(new File
        {
            Id = id, ScanId = "scan" + id, StorageId = "st" + id, Name = "a.txt", Path = "/a.txt", Hash = "h",
            ObjectStorageMetadata = "{}", Size = 3, LastModified = now, StorageLocation = "/", PathForDisplay = "/a.txt",
            ObjectIdentityId = "oi" + id, ObjectIdentityHash = "oih" + id, ScanResultId = "sr" + id, ProgressUpload = 100,
            ProgressScan = 100, ProcessingState = ProcessingState.InProgress, Created = now, DiscoveryStarted = now,
            DiscoveryStartedDaySec = 0, ScanCompletedTime = now, CreatedAt = now, LastUpdated = now, TenantId = ""
        });
        await files.SaveChangesAsync();
        return id;
    }

    private static EventBusOptions SmbRpc(string prefix) =>
        RemediationsEvents.GetDirectEventBusOptions($"{prefix}Smb{RemediationsEvents.QueueTag}", RemediationsEvents.RemediationToRemediationsSdkExchange, $"{prefix}Smb");

    /// <summary>An SMB storage (share) that the storage look-ups answer.</summary>
    public NewStorage AddStorage(string id) => Storages[id] = new NewStorage
    {
        Id = id, Name = "share", AccountId = "acc" + id,
        StorageType = new NewStorageType { Name = "SMB", ProtocolType = StorageProtocolType.Smb }
    };

    public static async Task<T> Next<T>(ConcurrentQueue<T> queue, Func<T, bool> match)
    {
        for (var i = 0; i < 300; i++)
        {
            var found = queue.FirstOrDefault(match);
            if (found is not null) return found;
            await Task.Delay(100);
        }

        throw new TimeoutException($"no {typeof(T).Name}");
    }

    private static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
            Environment.SetEnvironmentVariable(name, value);
    }

    public Task DisposeAsync()
    {
        _service?.Kill(entireProcessTree: true);
        return Task.CompletedTask;
    }
}
