/*
 * A hosted loop that sends MediatR commands on a timer. Each send gets a fresh DI scope, so scoped
 * handlers and their dependencies last for one send only. ExecuteAsync decides which commands run
 * and when. SendForEachTenant spreads one command over the tenants and absorbs its failures, so
 * the loop keeps going. The recovery command runs once before the first round, and the other
 * commands repeat in a fixed order every round.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Drives the scheduled-job queue: once at start it recovers in-progress jobs whose executor stopped
/// heart-beating, then every SCHEDULED_JOB_POLLER_INTERVAL_SECONDS it dispatches pending jobs, fails
/// timed-out ones and deletes old finished ones, and every heartbeat grace period redispatches jobs
/// that lost their executor's heartbeat. Each command runs once per tenant.
/// </summary>
internal sealed class ScheduledJobPollerService(IServiceScopeFactory scopeFactory, TimeProvider timeProvider) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Read once at start, so the loop keeps the grace period it saw then.
        var gracePeriod = TimeSpan.FromSeconds(EnvironmentVariable.ExecutorHeartbeatGracePeriodSeconds);
        // The deadline is taken before the recovery command, so time spent recovering counts
        // toward the first heartbeat check. Example: with a 60 s grace period and a 10 s interval,
        // rounds run at 0, 10, ... 60 s, so the first check falls on the seventh round.
        var nextHeartbeatCheck = timeProvider.GetUtcNow() + gracePeriod;
        // Sent before the timer exists, so recovery finishes before any pending job is dispatched.
        await SendForEachTenant(new RecoverStuckNoTtlJobsCommandRequest(), stoppingToken);

        // The TimeProvider is passed to the timer as well, so one fake clock drives both the ticks
        // and the heartbeat deadline.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(EnvironmentVariable.ScheduledJobPollerIntervalSeconds), timeProvider);
        // The do-while runs the first round at once. WaitForNextTickAsync then gates each later
        // round and ends the loop by throwing OperationCanceledException when stoppingToken fires.
        // A round that outlasts the interval does not queue up extra ticks: the next wait returns
        // at once.
        do
        {
            await SendForEachTenant(new DispatchPendingJobsCommandRequest(), stoppingToken);
            await SendForEachTenant(new HandleTimedOutJobsCommandRequest(), stoppingToken);
            // The check compares against the clock rather than counting rounds, so a slow round
            // neither skips nor doubles it.
            if (timeProvider.GetUtcNow() >= nextHeartbeatCheck)
            {
                await SendForEachTenant(new HandleExecutorHeartbeatLostJobsCommandRequest(), stoppingToken);
                // The new deadline is measured from when the check finished, not from the old
                // deadline, so two checks are always at least one grace period apart.
                nextHeartbeatCheck = timeProvider.GetUtcNow() + gracePeriod;
            }
            await SendForEachTenant(new DeleteOldCompletedJobsCommandRequest(), stoppingToken);
        } while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    /// <summary>
    /// Returns normally on every failure except cancellation, so one bad command never stops the
    /// rounds. The same command instance is sent to every tenant.
    /// </summary>
    private async Task SendForEachTenant(IRequest<Unit> command, CancellationToken cancellationToken)
    {
        try
        {
            // In single-tenant mode there is one scope and one send, with no tenant lookup.
            if (!EnvironmentVariable.MultiTenantEnabled)
            {
                using var scope = scopeFactory.CreateScope();
                await scope.ServiceProvider.GetRequiredService<IMediator>().Send(command, cancellationToken);
                return;
            }

            GetTenantsQueryResponse tenants;
            // The tenant query gets its own scope, which is disposed before any tenant's command
            // runs.
            using (var scope = scopeFactory.CreateScope())
            {
                tenants = await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new GetTenantsQueryRequest(), cancellationToken);
            }
            // A failed lookup, or one with no tenant list, skips this command for every tenant in
            // this round; the next tick tries again.
            if (tenants.Result != RestResponse.ResultType.Success || tenants.Tenants == null)
            {
                Log.Error("Failed to retrieve tenants for {Command}", command.GetType().Name);
                return;
            }

            // ToList takes a snapshot of the tenants before any command runs. Tenants are served
            // one after another in list order. An exception from one ends the loop, so the
            // remaining tenants wait for the next round.
            foreach (var tenant in tenants.Tenants.ToList())
            {
                // Each tenant gets a new scope from CreateScopeForTenant with that tenant's id, so
                // no scoped service is shared between tenants.
                using var scope = scopeFactory.CreateScopeForTenant(tenant.Id);
                await scope.ServiceProvider.GetRequiredService<IMediator>().Send(command, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is filtered out by the catch clause, so it reaches ExecuteAsync and
            // stops the service; every other exception ends here as a log entry naming the command
            // type.
            Log.Error(ex, "Scheduled job poller failed to run {Command}", command.GetType().Name);
        }
    }
}
