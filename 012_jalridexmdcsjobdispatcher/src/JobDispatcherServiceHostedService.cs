/*
 * Registers this process with a named semaphore and then polls it every five seconds. While the
 * semaphore answers Execute, it starts the re-encryption saga orchestrator once and arranges for
 * the job dispatcher and telemetry services to start once the host signals application start. All
 * dependencies come from a scope created in the constructor and are kept for the lifetime of this
 * service. StartAsync registers before it creates the timer, and StopAsync disposes the timer.
 * Wait and Ping results only log, and any other result throws and is logged by the timer handler.
 */
namespace jalridex.mdcs.job.dispatcher;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdss.semaphore;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

[ExcludeFromCodeCoverage( Justification = "Pure lifecycle wiring, no business logic to test." )]
internal sealed class JobDispatcherServiceHostedService : IHostedService
{
    private readonly IJobDispatcherService _jobDispatcherService;
    private readonly IJobDispatcherTelemetryService _jobDispatcherTelemetryStartingService;
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly ISemaphoreService _semaphoreService;
    private readonly ReEncryptionSagaOrchestrator _reEncryptionSagaOrchestrator;
    /// <summary>
    /// Generated once per instance and passed to both Register and HandleExecution, so the
    /// semaphore sees the same identity on every call.
    /// </summary>
    private readonly string _executionGuid;
    /// <summary>
    /// Once set, this flag and the next are never cleared, so later Execute ticks do not start
    /// anything again.
    /// </summary>
    private bool _hasRegistered;
    private bool _hasStartedOrchestrator;
    /// <summary>
    /// 0 means idle and 1 means a tick is in progress. It is changed only through Interlocked so
    /// that concurrent Elapsed callbacks agree on its value.
    /// </summary>
    private int _isTickRunning;
    private Timer _timer;

    public JobDispatcherServiceHostedService( IServiceScopeFactory scopeFactory )
    {
        this._executionGuid = Guid.CreateVersion7().ToString();
        var scope = scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;

        this._jobDispatcherService = sp.GetRequiredService<IJobDispatcherService>();
        this._jobDispatcherTelemetryStartingService = sp.GetRequiredService<IJobDispatcherTelemetryService>();
        this._appLifetime = sp.GetRequiredService<IHostApplicationLifetime>();
        this._semaphoreService = sp.GetRequiredService<ISemaphoreService>();
        this._reEncryptionSagaOrchestrator = sp.GetRequiredService<ReEncryptionSagaOrchestrator>();
    }

    private static TimeSpan RunInterval => TimeSpan.FromSeconds( 5 );

    /// <summary>
    /// Sent to the semaphore on registration and on every tick. At 15 seconds it covers three
    /// 5-second run intervals.
    /// </summary>
    private static TimeSpan KeepAliveInterval => TimeSpan.FromSeconds( 15 );

    public async Task StartAsync( CancellationToken cancellationToken )
    {
        cancellationToken.ThrowIfCancellationRequested();

        Log.Information( "Started" );

        await this._semaphoreService.Register( "MDSS-Cache-Job-Dispatcher-Instance", this._executionGuid, KeepAliveInterval, cancellationToken );

        Log.Information( "Registered " + this._executionGuid );
        this._timer = new Timer( RunInterval.TotalMilliseconds );
        // Elapsed fires on a pool thread and does not wait for an async handler, so a tick that
        // arrives while another is still running is skipped.
        this._timer.Elapsed += async ( _, _ ) =>
        {
            // Exchange stores 1 and returns the previous value, so only the callback that saw 0
            // goes on to DoJob.
            if ( Interlocked.Exchange( ref this._isTickRunning, 1 ) == 1 )
            {
                return;
            }
            try
            {
                // The token is the one passed to StartAsync, captured by this closure.
                await this.DoJob( cancellationToken );
            }
            catch ( Exception ex )
            {
                Log.Error( ex, "Job dispatcher tick failed" );
            }
            finally
            {
                // Reset in finally so that a failed tick does not block every later tick.
                Interlocked.Exchange( ref this._isTickRunning, 0 );
            }
        };
        this._timer.AutoReset = true;
        this._timer.Enabled = true;

        await Task.CompletedTask;
    }

    public async Task StopAsync( CancellationToken cancellationToken )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The timer is null if StartAsync threw or was cancelled before creating it.
        this._timer?.Dispose();

        await Task.CompletedTask;
    }

    private async Task DoJob( CancellationToken cancellationToken )
    {
        cancellationToken.ThrowIfCancellationRequested();

        var executionState = await this._semaphoreService.HandleExecution( "MDSS-Cache-Job-Dispatcher-Instance", this._executionGuid, KeepAliveInterval, cancellationToken );

        switch ( executionState )
        {
            case SemaphoreResult.Execute:
                Log.Debug( "Can execute..." );
                // The flag is set only after OnStarted completes, so if it throws, the next
                // Execute tick tries again.
                if ( !this._hasStartedOrchestrator )
                {
                    Log.Debug( "Starting re-encryption saga orchestrator..." );
                    await this._reEncryptionSagaOrchestrator.OnStarted( cancellationToken );
                    this._hasStartedOrchestrator = true;
                }
                if ( !this._hasRegistered )
                {
                    Log.Debug( "Starting job dispatcher service..." );
                    // The callback runs when the host signals that it has started, or at once if
                    // it already has.
                    this._appLifetime.ApplicationStarted.Register( async () =>
                    {
                        await this._jobDispatcherService.OnStarted( cancellationToken );
                        await this._jobDispatcherTelemetryStartingService.OnStarted( cancellationToken );
                    } );
                    this._hasRegistered = true;
                }
                break;
            case SemaphoreResult.Wait:
            case SemaphoreResult.Ping:
                // Neither result changes state; the instance simply keeps calling HandleExecution
                // on later ticks.
                Log.Debug( executionState == SemaphoreResult.Wait ? "Waiting..." : "Pinging..." );
                break;
            default:
                Log.Error( "Unable to handle Semaphore result" );
                // The exception is caught and logged by the timer handler.
                throw new InvalidOperationException( $"Unexpected semaphore result: {executionState}" );
        }
    }
}
