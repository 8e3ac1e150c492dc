using System.Text.Json;
using Xunit;
using jalridex.mdss.database.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;
using Quartz;
using Quartz.Impl;
using Serilog;

namespace jalridex.mdcs.job.dispatcher.Tests;

/// <summary>
/// The program's own registrations and subscriptions against the local servers (source .ci/env.sh).
/// The storages and workflow services' stores answer from here: the storages, accounts and scans a test puts in Storages, Accounts
/// and Scans (scan updates change their additional properties), one schedule per id asked for that fires within the minute, and an
/// account with autodiscovery on per other id asked for. The bus is never disposed.
/// </summary>
[CollectionDefinition(nameof(ProgramFixture))]
public sealed class ProgramCollection : ICollectionFixture<ProgramFixture>;

public sealed class ProgramFixture : IAsyncLifetime
{
    internal ServiceProvider Services { get; private set; } = null!;
    internal EventBus Bus { get; private set; } = null!;
    internal IScheduler Scheduler { get; private set; } = null!;
    /// <summary>
    /// The scans the discovery service's store holds, by id; tests add and remove their own.
    /// </summary>
    internal System.Collections.Concurrent.ConcurrentDictionary<string, jalridex.mdss.core.infrastructure.ScanDto> Scans { get; } = new();
    /// <summary>
    /// The storages the storage store holds, by id; tests add and remove their own.
    /// </summary>
    internal System.Collections.Concurrent.ConcurrentDictionary<string, jalridex.mdss.core.infrastructure.NewStorage> Storages { get; } = new();
    /// <summary>
    /// The accounts the account store holds, by id; any other id is an account with autodiscovery on.
    /// </summary>
    internal System.Collections.Concurrent.ConcurrentDictionary<string, jalridex.mdss.core.infrastructure.AccountDto> Accounts { get; } = new();
    internal TaskCompletionSource<string> ScheduleFired { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public async Task InitializeAsync()
    {
        // A short heartbeat grace period, so a test sees a job redispatched once it has passed.
        Environment.SetEnvironmentVariable("EXECUTOR_HEARTBEAT_GRACE_PERIOD_SECONDS", "1");
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Console().CreateLogger();
        Program._eventBusFactory = new EventBusFactory();
        Bus = await Program._eventBusFactory.CreateEventBus(new EventBusConfig("RABBITMQ_DISPATCHER_PREFETCH_COUNT"));
        await Bus.InitializeSubscriberQueues(JobDispatcherFanoutQueues.GetSubscriberOptions());

        Scheduler = await StdSchedulerFactory.GetDefaultScheduler();
        var services = new ServiceCollection();
        services.AddLogging();
        Program.ConfigureServices(services, new HostingEnvironment { EnvironmentName = "Production" }, Scheduler);
        Services = services.BuildServiceProvider();

        using (var scope = Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync();
            await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync();
            var database = scope.ServiceProvider.GetRequiredService<JobDispatcherDbContext>().Database;
            await database.EnsureSchemaAsync();
            await database.ExecuteSqlRawAsync(ScheduledJobEntityTypeConfiguration.PendingSingletonIndexSql);
            // Jobs earlier runs left running would fill the heartbeat check's batch of ten.
            await scope.ServiceProvider.GetRequiredService<JobDispatcherDbContext>().ScheduledJobs.Where(j => j.CallerServiceName == "Tests").ExecuteDeleteAsync();
        }

        await Bus.SubscribeRpc<GetScanEvent, GetScanEventRpcResponse>(DiscoveryEvents.GetOptions(nameof(GetScanEvent)),
            (query, _) => Task.FromResult(new GetScanEventRpcResponse { Result = RpcResponse.ResultType.Success, Scans = Scans.Values.Where(s => Matches(query.Filter, s)).ToList() }));
        await Bus.SubscribeRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(JobDispatcherEvents.GetOptions(nameof(StorageDbQueryEvent)),
            (query, _) => Task.FromResult(new StorageDbQueryRpcResponse
            {
                Result = RpcResponse.ResultType.Success, ListContent = Storages.Values.Select(s => JsonSerializer.SerializeToElement(s)).ToList(),
                Content = query.DbQueryType == StorageDbQueryType.GetById && Storages.TryGetValue(query.Content!.Value.GetProperty("StorageId").GetString()!, out var storage)
                    ? JsonSerializer.SerializeToElement(storage) : default
            }));
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(JobDispatcherEvents.GetOptions(nameof(AccountDbQueryEvent)),
            (query, _) => Task.FromResult(new AccountDbQueryRpcResponse
            {
                Result = RpcResponse.ResultType.Success, ListContent = [],
                Content = query.DbQueryType == DbQueryType.GetById
                    ? JsonSerializer.SerializeToElement(Accounts.GetValueOrDefault(query.Content!.Value.GetProperty("AccountId").GetString()!) ?? AutodiscoveredAccount(query.Content!.Value.GetProperty("AccountId").GetString()!))
                    : default
            }));
        // The scan store takes the additional properties the scan cache writes through.
        await Bus.SubscribeRpc<UpdateScanEvent, UpdateScanRpcResponse>(DiscoveryEvents.GetOptions(nameof(UpdateScanEvent)), (update, _) =>
        {
            if (Scans.TryGetValue(update.Scan.ScanId, out var scan)) scan.AdditionalProperties = update.Scan.AdditionalProperties;
            return Task.FromResult(new UpdateScanRpcResponse { Result = RpcResponse.ResultType.Success });
        });
        await Bus.SubscribeRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>(
            JobDispatcherEvents.GetOptions(JobDispatcherEvents.GetScheduledScanQueryDb), (query, _) => Task.FromResult(
                new GetScheduledScanQueryEventRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ScheduledScans = query.Filter?.ScheduledScanId?.Select(DueSchedule).ToList() ?? []
                }));
        await Bus.SubscribeRpc<UpdateScheduledScanEvent, UpdateScheduledScanRpcResponse>(
            JobDispatcherEvents.GetOptions(JobDispatcherEvents.UpdateScheduledScan), (update, _) =>
            {
                ScheduleFired.TrySetResult(update.ScheduledScanId);
                return Task.FromResult(new UpdateScheduledScanRpcResponse { Result = RpcResponse.ResultType.Success });
            });

        // What the hosted service starts once it holds the lock; its scope lives as long as the host.
        await Services.CreateScope().ServiceProvider.GetRequiredService<ReEncryptionSagaOrchestrator>().OnStarted();
        await Services.GetRequiredService<IJobDispatcherService>().OnStarted(CancellationToken.None);
    }

    /// <summary>
    /// A minutely schedule created 57 seconds ago, so its first run falls within the coming minute.
    /// </summary>
    private static jalridex.mdss.core.infrastructure.ScheduledScanDto DueSchedule(string id) => new()
    {
        Id = id, Name = "Test schedule", StorageId = "storage-1", UserId = "u1", WorkflowId = "wf-1",
        CreatedAt = DateTime.UtcNow.AddSeconds(-57),
        RecurrencePattern = new jalridex.mdss.core.infrastructure.RecurrencePatternDto
        {
            Type = jalridex.mdss.core.infrastructure.RecurrencePatternDto.RecurrencePatternType.Minutely,
            MinutelyRecurrence = new jalridex.mdss.core.infrastructure.MinutelyRecurrenceDto { EveryNumberOfMinutes = 1 },
            AvoidConcurrentScheduleRuns = false
        }
    };

    private static bool Matches(GetScanEventFilter? filter, jalridex.mdss.core.infrastructure.ScanDto scan) =>
        (filter?.ScanId?.Contains(scan.Id) ?? true) && (filter?.StorageId is null || filter.StorageId == scan.StorageId) && (filter?.ScanType?.Contains(scan.ScanType) ?? true) &&
        (filter?.ScanningState?.Contains(scan.ScanningState) ?? true) && (filter?.DiscoveryState?.Contains(scan.DiscoveryState) ?? true);

    private static jalridex.mdss.core.infrastructure.AccountDto AutodiscoveredAccount(string id) => new()
    {
        Id = id, Name = "Test account", Credentials = "{}", AutoDiscovery = true, AutodiscoveryDestinationGroupId = "group-1"
    };

    public Task DisposeAsync() => Task.CompletedTask;
}
