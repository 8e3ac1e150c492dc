/*
 * Ties four event-driven services to the host lifetime. StartAsync does not start them directly;
 * it queues each one's OnStarted to run once the application has started. Any failure in one of
 * them logs a fatal error and shuts the application down.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// Keeps only the injected services and the lifetime; it holds no state of its own.
/// </summary>
internal sealed class RemediationsHostedService : IHostedService
{
    private readonly IRemediationActionsService _remediationActionsService;
    private readonly ITriggeredActionsService _triggeredActionsService;
    private readonly IPreProcessRemediationActionsService _preProcessRemediationActionsService;
    private readonly IPostProcessRemediationActionsService _postProcessRemediationActionsService;
    private readonly IHostApplicationLifetime _appLifetime;

    public RemediationsHostedService(IRemediationActionsService remediationActionsService,
        ITriggeredActionsService triggeredActionsService,
        IPreProcessRemediationActionsService preProcessRemediationActionsService,
        IPostProcessRemediationActionsService postProcessRemediationActionsService,
        IHostApplicationLifetime appLifetime)
    {
        _remediationActionsService = remediationActionsService ?? throw new ArgumentNullException(nameof(remediationActionsService));
        _triggeredActionsService = triggeredActionsService ?? throw new ArgumentNullException(nameof(triggeredActionsService));
        _preProcessRemediationActionsService = preProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(preProcessRemediationActionsService));
        _postProcessRemediationActionsService = postProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(postProcessRemediationActionsService));
        _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
    }

    /// <summary>
    /// Returns as soon as the four callbacks are registered; the services start later, when
    /// ApplicationStarted fires.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Log.Information("Started");

        // Register takes an Action, so this async lambda runs as fire-and-forget and the host does
        // not wait for it. That is why every exception must be caught inside the lambda. The
        // StartAsync token is captured and passed on to OnStarted.
        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _remediationActionsService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Remediation actions service failed to start");
                // A service that cannot subscribe stops the whole application instead of leaving
                // it running half started.
                _appLifetime.StopApplication();
            }
        });

        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _triggeredActionsService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Triggered actions service failed to start");
                _appLifetime.StopApplication();
            }
        });

        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _preProcessRemediationActionsService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Pre-process remediation actions service failed to start");
                _appLifetime.StopApplication();
            }
        });

        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _postProcessRemediationActionsService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Post-process remediation actions service failed to start");
                _appLifetime.StopApplication();
            }
        });

        await Task.CompletedTask;
    }

    /// <summary>
    /// Only checks the token; the services have nothing to unsubscribe or flush here.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await Task.CompletedTask;
    }
}
