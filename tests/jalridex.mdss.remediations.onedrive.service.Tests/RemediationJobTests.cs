using System.Net;
using System.Net.Sockets;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.onedrive.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations, against the Graph stand-in (.ci/servers.sh, .ci/env.sh);
/// the bus is a recorder.
/// </summary>
public sealed class RemediationJobTests
{
    private const string User = "remediation-tests@local.test";
    private readonly RecordingBus _bus = new();
    private readonly string _drive = Path.Combine(AppContext.BaseDirectory, "../../../../../.local/graph", User);
    private readonly string _storage, _account;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        Directory.CreateDirectory(_drive);
        var aes = new ManagedAesFactory().CreateManagedAes();
        _account = JsonConvert.SerializeObject(new { Id = "acc", Name = "od", Description = "", ProtocolType = 1, AutoDiscovery = false, AutodiscoveryDestinationGroupId = "",
            Credentials = JsonConvert.SerializeObject(new { TenantId = "local-tenant", ClientId = "local-client", ClientSecret = aes.EncryptUtf8ToBase64("local-secret") }) });
        _storage = JsonConvert.SerializeObject(new { Id = "st", Name = "onedrive", ClientId = "c", Source = "{}", StorageType = new { ProtocolType = 1, VendorType = 1 } });

        var services = new ServiceCollection();
        Program.ConfigureHost(services, new EventBusFactory());
        services.AddSingleton<IEventBusService>(_bus);
        services.BuildServiceProvider().GetRequiredService<IRemediationActionsService>().OnStarted().GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Move_uploads_the_source_object_to_the_users_drive()
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        using var source = Serve("hello drive");
        var metadata = JsonConvert.SerializeObject(new
        {
            ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(source.Prefixes.Single() + name), 11),
            SourceStorageMetadata = JsonConvert.SerializeObject(new { Id = "web", Name = "web", StorageType = new { ProtocolType = 3 } }),
            DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, SourceAccountMetadata = _account,
            OriginalObjectPath = name, RelativeObjectName = name, IsCdrDependentAction = false, DestinationUserId = User
        });

        var completed = await Run(RemediationActionType.MoveAllowed, new { Id = "f1", Name = name, Path = name, ScanId = "s1" }, metadata);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("hello drive", await File.ReadAllTextAsync(Path.Combine(_drive, name)));
    }

    [Fact]
    public async Task Delete_removes_the_drive_item()
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        await File.WriteAllTextAsync(Path.Combine(_drive, name), "x");

        var completed = await Delete(name);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(File.Exists(Path.Combine(_drive, name)));
    }

    [Fact]
    public async Task Delete_of_a_missing_object_reports_the_failure()
    {
        var completed = await Delete("no-such-file.txt");

        Assert.Equal(RemediationResult.Failed, completed.Result);
        Assert.Contains("Failed to delete object", completed.RemediationError.Summary);
    }

    private Task<RemediationActionCompletedEvent> Delete(string path)
    {
        var itemId = Convert.ToBase64String(Encoding.UTF8.GetBytes(path)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return Run(RemediationActionType.Delete, new { Id = "f1", Name = path, Path = path, ScanId = "s1",
            ObjectStorageMetadata = JsonConvert.SerializeObject(new { UserId = User, DriveId = User, DriveItemId = itemId }) }, "{\"IsCdrDependentAction\":false}");
    }

    private async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, object objectMessage, string actionMetadata)
    {
        await _bus.RemediationActionStart(new RemediationActionStartEvent
        {
            ObjectId = "f1", ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage), StorageProtocolType = ProtocolType.GraphSdk, TenantId = null, RemediationType = 0,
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
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(content));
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
