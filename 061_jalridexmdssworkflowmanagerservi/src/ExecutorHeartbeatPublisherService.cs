/*
 * Runs a hosted background loop that, on each timer tick, asks the active job tracker for running
 * job ids grouped by tenant and publishes one heartbeat event per tenant. A failed publish for one
 * tenant is logged and the remaining tenants still get theirs.
 */
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Tells the job scheduler, every EXECUTOR_HEARTBEAT_INTERVAL_SECONDS, which of its jobs this
/// instance is still running, one event per tenant.
/// </summary>
internal sealed class ExecutorHeartbeatPublisherService(IEventBusService eventBusService, IActiveJobTracker activeJobTracker) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The interval is read once at start, and ticks that fall due during a slow round collapse
        // into one, so rounds never pile up.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(EnvironmentVariable.ExecutorHeartbeatIntervalSeconds));
        // The first heartbeat goes out one full interval after start. Cancelling stoppingToken
        // ends the loop by throwing OperationCanceledException.
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            foreach (var tenantJobs in activeJobTracker.GetActiveJobsByTenant())
            {
                try
                {
                    // The tenant's job ids are copied into a list, so the event holds a fixed
                    // snapshot rather than the tracker's grouping.
                    await eventBusService.PublishExecutorHeartbeatEvent(
                        new ExecutorHeartbeatEvent { ActiveJobIds = tenantJobs.ToList(), TenantId = tenantJobs.Key }, stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Cancellation is excluded by the filter, so shutdown stops the loop instead
                    // of being logged as a failed publish.
                    Log.Warning(ex, "Unable to publish executor heartbeat for tenant {TenantId}", tenantJobs.Key);
                }
            }
        }
    }
}
