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
/// The storages and workflow services' stores answer from here: no storages, accounts or scans, and
/// one schedule per id asked for that fires within the minute. The bus is never disposed.
/// </summary>
[CollectionDefinition(nameof(ProgramFixture))]
public sealed class ProgramCollection : ICollectionFixture<ProgramFixture>;

public sealed class ProgramFixture : IAsyncLifetime
{
    internal ServiceProvider Services { get; private set; } = null!;
    internal EventBus Bus { get; private set; } = null!;
    internal IScheduler Scheduler { get; private set; } = null!;
    internal TaskCompletionSource<string> ScheduleFired { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public async Task InitializeAsync()
    {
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
        }

        await Bus.SubscribeRpc<GetScanEvent, GetScanEventRpcResponse>(DiscoveryEvents.GetOptions(nameof(GetScanEvent)),
            (_, _) => Task.FromResult(new GetScanEventRpcResponse { Result = RpcResponse.ResultType.Success, Scans = [] }));
        await Bus.SubscribeRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(JobDispatcherEvents.GetOptions(nameof(StorageDbQueryEvent)),
            (_, _) => Task.FromResult(new StorageDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, ListContent = [] }));
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(JobDispatcherEvents.GetOptions(nameof(AccountDbQueryEvent)),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, ListContent = [] }));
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

    public Task DisposeAsync() => Task.CompletedTask;
}
