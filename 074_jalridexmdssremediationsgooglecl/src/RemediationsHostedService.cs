/*
 * Starts four services inside the .NET generic host without blocking host startup. StartAsync
 * registers one callback per service on ApplicationStarted, and each callback awaits that
 * service's OnStarted with the token StartAsync received. The callbacks are independent, so a
 * failure in one does not stop the others from being started. Any failure is logged as fatal
 * through Serilog's static Log and asks the host to shut the whole application down. StopAsync
 * calls nothing on the four services.
 */
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.googlecloud.service
{
    /// <inheritdoc />
    internal sealed class RemediationsHostedService : IHostedService
    {
        /// <summary>
        /// Each of these four services gets exactly one OnStarted call from this class, through its
        /// own ApplicationStarted callback, and nothing here ever stops them.
        /// </summary>
        private readonly IRemediationActionsService _remediationActionsService;
        private readonly ITriggeredActionsService _triggeredActionsService;
        private readonly IPreProcessRemediationActionsService _preProcessRemediationActionsService;
        private readonly IHostApplicationLifetime _appLifetime;
        private readonly IPostProcessRemediationActionsService _postProcessRemediationActionsService;

        public RemediationsHostedService(IRemediationActionsService remediationActionsService,
                                         ITriggeredActionsService triggeredActionsService,
                                         IPreProcessRemediationActionsService preProcessRemediationActionsService,
                                         IPostProcessRemediationActionsService postProcessRemediationActionsService,
                                         IHostApplicationLifetime appLifetime)
        {
            // The checks run in parameter order, so when several arguments are null the exception
            // names the first of them.
            _remediationActionsService = remediationActionsService ?? throw new ArgumentNullException(nameof(remediationActionsService));
            _triggeredActionsService = triggeredActionsService ?? throw new ArgumentNullException(nameof(triggeredActionsService));
            _preProcessRemediationActionsService = preProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(preProcessRemediationActionsService));
            _postProcessRemediationActionsService = postProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(postProcessRemediationActionsService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        /// <inheritdoc />
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // An already-cancelled startup token throws OperationCanceledException here, before
            // any callback is registered, so none of the four services is started.
            cancellationToken.ThrowIfCancellationRequested();
            Log.Information("Started");
            // Subscriptions wait for ApplicationStarted so messages are handled only once the host
            // is fully started; StartAsync itself returns without waiting for them.
            _ = _appLifetime.ApplicationStarted.Register(async () =>
            {
                // This async lambda is fire-and-forget as a callback, so an exception from
                // OnStarted is not observed by StartAsync.
                try
                {
                    // Because the await sits inside the try, both a synchronous throw from
                    // OnStarted and a faulted task land in the catch below.
                    await _remediationActionsService.OnStarted(cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Fatal(ex, "Remediation actions service failed to start");
                    // StopApplication only requests a graceful shutdown, so services whose
                    // OnStarted already succeeded keep running until the host stops.
                    _appLifetime.StopApplication();
                }
            });
            // A CancellationToken runs its callbacks in reverse order of registration, so this and
            // the later registrations fire before the one above. Each callback runs only up to its
            // first incomplete await before the next one begins, so the post-process service's
            // OnStarted is entered first.
            _ = _appLifetime.ApplicationStarted.Register(async () =>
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
            _ = _appLifetime.ApplicationStarted.Register(async () =>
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
            _ = _appLifetime.ApplicationStarted.Register(async () =>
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
            // Awaiting a completed task lets this async method finish synchronously, right after
            // the registrations.
            await Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Apart from this check for an already-cancelled token, StopAsync does nothing.
            cancellationToken.ThrowIfCancellationRequested();
            await Task.CompletedTask;
        }
    }
}
