using System.Net;
using System.Net.Sockets;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.alibabacloud.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations, over the OSS stand-in folder; the bus is a recorder.
/// </summary>
public sealed class RemediationJobTests
{
    private readonly RecordingBus _bus = new();
    private readonly string _bucket;
    private readonly string _storage, _account;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        var root = Path.Combine(Path.GetTempPath(), "oss051-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ALIBABA_OSS_ROOT", root);
        _bucket = Directory.CreateDirectory(Path.Combine(root, "bkt")).FullName;
        _account = JsonConvert.SerializeObject(new { Id = "acc", Name = "oss", Description = "", ProtocolType = 5, AutoDiscovery = false, AutodiscoveryDestinationGroupId = "",
            Credentials = JsonConvert.SerializeObject(new { AccessKeyId = "local-access-key", AccessKeySecret = "local-access-secret", Endpoint = "oss-local" }) });
        _storage = JsonConvert.SerializeObject(new { Id = "st", Name = "oss", ClientId = "c", Source = "{\"BucketName\":\"bkt\",\"FolderLocation\":\"quarantine\"}",
            StorageType = new { ProtocolType = 5, VendorType = 9 } });

        var services = new ServiceCollection();
        Program.ConfigureHost(services, new EventBusFactory());
        services.AddSingleton<IEventBusService>(_bus);
        services.BuildServiceProvider().GetRequiredService<IRemediationActionsService>().OnStarted().GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Move_puts_the_source_object_under_the_storage_folder()
    {
        using var source = Serve("hello oss");

        var completed = await Run(RemediationActionType.MoveAllowed, Report, Move(source.Prefixes.Single() + "report.txt"));

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("hello oss", await File.ReadAllTextAsync(Path.Combine(_bucket, "quarantine", "docs", "report.txt")));
    }

    [Fact]
    public async Task Delete_removes_the_object()
    {
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(_bucket, "quarantine", "docs")).FullName, "report.txt");
        await File.WriteAllTextAsync(file, "x");

        var completed = await Run(RemediationActionType.Delete, Report, "{\"IsCdrDependentAction\":false}");

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task Move_of_a_missing_source_object_reports_the_failure()
    {
        using var source = Serve(null);

        var completed = await Run(RemediationActionType.MoveAllowed, Report, Move(source.Prefixes.Single() + "missing.txt"));

        Assert.Equal(RemediationResult.Failed, completed.Result);
        Assert.Contains("Failed to download object", completed.RemediationError.Summary);
    }

    private static readonly object Report = new { Id = "f1", Name = "report.txt", Path = "docs/report.txt", ScanId = "s1" };

    private string Move(string url) => JsonConvert.SerializeObject(new
    {
        ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(url), 9),
        SourceStorageMetadata = JsonConvert.SerializeObject(new { Id = "web", Name = "web", StorageType = new { ProtocolType = 3 } }),
        DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, SourceAccountMetadata = _account,
        OriginalObjectPath = "docs/report.txt", RelativeObjectName = "report.txt", IsCdrDependentAction = false
    });

    private async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, object objectMessage, string actionMetadata)
    {
        await _bus.RemediationActionStart(new RemediationActionStartEvent
        {
            ObjectId = "f1", ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage), StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a1", ActionType = type, ActionMetadata = actionMetadata }
        }, CancellationToken.None);
        return Assert.Single(_bus.Completed);
    }

    private static HttpListener Serve(string content)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            if (content == null) context.Response.StatusCode = 404;
            else await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(content));
            context.Response.Close();
        });
        return listener;
    }

    private sealed class RecordingBus : IEventBusService
    {
        public Func<RemediationActionStartEvent, CancellationToken, Task> RemediationActionStart { get; private set; }
        public List<RemediationActionCompletedEvent> Completed { get; } = [];

        public Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            RemediationActionStart = callbackFunction;
            return Task.CompletedTask;
        }

        public Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default)
        {
            Completed.Add(remediationActionCompletedEvent);
            return Task.CompletedTask;
        }

        public Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new() =>
            Task.FromResult(new TResponse { Result = RpcResponse.ResultType.Success });

        public Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
