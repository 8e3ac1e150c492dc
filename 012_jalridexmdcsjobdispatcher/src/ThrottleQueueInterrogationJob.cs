/*
 * Each run reads the message count of three named queues at every MessagePriority value. Each
 * count goes into a hash cache under a key built from the queue name and priority. Every queue is
 * paired with a pending-files threshold from environment variables. A count above that threshold
 * only adds a warning, and the count is cached either way. Entries expire after twice the run
 * interval.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Periodically polls RabbitMQ for queue depths and caches them in Redis.
/// This enables the ThrottleMiddleware to make decisions without calling RabbitMQ's slow Management API on every HTTP request.
/// </summary>
internal sealed class ThrottleQueueInterrogationJob : MultiTenantJob, IThrottleQueueInterrogationJob
{
    private readonly IEventBusService _eventBusService;
    private readonly ICacheServiceFactory _cacheServiceFactory;
    /// <summary>
    /// Static, so it is built once when the type initializes and the expiry uses the interval read
    /// at that moment. Example: a 30-second interval gives 60-second entries, so one missed run
    /// does not drop a cached depth.
    /// </summary>
    private static readonly CacheOptions CacheOptions = new()
    {
        ExpirationType = ExpirationType.Relative,
        ExpirationTimeSpan = TimeSpan.FromSeconds(EnvironmentVariable.ThrottleQueueInterrogationIntervalSeconds * 2)
    };

    /// <summary>
    /// Read from the environment on each access, whereas the cache expiry was fixed at type
    /// initialization.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(EnvironmentVariable.ThrottleQueueInterrogationIntervalSeconds);
    protected override string JobName => nameof(ThrottleQueueInterrogationJob);
    protected override bool UseSemaphore => true;

    public ThrottleQueueInterrogationJob(
        IEventBusService eventBusService,
        ICacheServiceFactory cacheServiceFactory,
        IMediator mediator,
        ITenantProvider tenantProvider)
        : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _cacheServiceFactory = cacheServiceFactory;
    }

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // The queue names are fixed literals, and each is checked against its own threshold.
        var throttledQueues = new[]
        {
            (Name: "object_ready_for_scan_queue", Threshold: EnvironmentVariable.DiscoveryThrottlerMaxPendingFiles),
            (Name: "object_not_scanned_queue", Threshold: EnvironmentVariable.DiscoveryThrottlerNotScannedMaxPendingFiles),
            (Name: "remediation_completed_queue", Threshold: EnvironmentVariable.DiscoveryThrottlerRemediationCompletedMaxPendingFiles)
        };

        // A new hash service is obtained from the factory on every run.
        var hashService = _cacheServiceFactory.CreateHashService();
        // Every defined priority value is polled, so a run makes three reads per priority value.
        var priorities = Enum.GetValues<MessagePriority>();

        foreach (var (queueName, threshold) in throttledQueues)
        {
            foreach (var priority in priorities)
            {
                var currentNumberOfMessagesInQueue = await _eventBusService.GetNumberOfMessagesInQueue(queueName, priority);
                var cacheKey = ThrottleQueueCacheKeys.GetKey(queueName, priority);

                // The value is cached before the threshold check, so counts above the threshold
                // are still stored.
                await hashService.Set(cacheKey, currentNumberOfMessagesInQueue, CacheOptions, cancellationToken);

                if (currentNumberOfMessagesInQueue > threshold)
                {
                    Log.Warning(
                        "ThrottleQueueInterrogationJob - Queue {QueueName} with priority {Priority} has {Depth} messages, exceeding threshold {Threshold}",
                        queueName, priority, currentNumberOfMessagesInQueue, threshold);
                }
            }
        }
        // Reached only when every read and write above has completed without throwing.
        Log.Information("ThrottleQueueInterrogationJob - Queue depths cached successfully");
    }
}
