/*
 * Starts four remediation services through their OnStarted methods once the host reports that the
 * application has started: remediation actions, triggered actions, pre-process and post-process.
 * StartAsync only registers the callbacks and returns at once, so the services start after every
 * hosted service's StartAsync has finished. A failure in any one of them is logged as fatal and
 * stops the whole application. StopAsync does nothing beyond checking its token.
 */
using Microsoft.Extensions.Hosting;

namespace jalridex.mdss.remediations.onedrive.service
{
    internal sealed class RemediationsHostedService : IHostedService
    {
        private readonly IRemediationActionsService _remediationActionsService;
        private readonly ITriggeredActionsService _triggeredActionsService;
        private readonly IPreProcessRemediationActionsService _preProcessRemediationActionsService;
        private readonly IPostProcessRemediationActionsService _postProcessRemediationActionsService;
        /// <summary>
        /// Supplies both the ApplicationStarted trigger and StopApplication, which is called when
        /// any service fails to start.
        /// </summary>
        private readonly IHostApplicationLifetime _appLifetime;

        public RemediationsHostedService(IRemediationActionsService remediationActionsService, ITriggeredActionsService triggeredActionsService,
            IPreProcessRemediationActionsService preProcessRemediationActionsService, IPostProcessRemediationActionsService postProcessRemediationActionsService,
            IHostApplicationLifetime appLifetime)
        {
            _remediationActionsService = remediationActionsService ?? throw new ArgumentNullException(nameof(remediationActionsService));
            _triggeredActionsService = triggeredActionsService ?? throw new ArgumentNullException(nameof(triggeredActionsService));
            _preProcessRemediationActionsService = preProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(preProcessRemediationActionsService));
            _postProcessRemediationActionsService = postProcessRemediationActionsService ?? throw new ArgumentNullException(nameof(postProcessRemediationActionsService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // An already cancelled startup token throws here before any callback is registered,
            // and then none of the four services is started.
            cancellationToken.ThrowIfCancellationRequested();

            Serilog.Log.Information("Started");
            // Each callback is an async lambda run as async void, so registration is started
            // without being awaited and each one catches its own exception and stops the host. The
            // token captured here is the startup token.
            _appLifetime.ApplicationStarted.Register(async () =>
            {
                try
                {
                    await _remediationActionsService.OnStarted(cancellationToken);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Fatal(ex, "Remediation actions service failed to start");
                    _appLifetime.StopApplication();
                }
            });
            // Each callback hands control back at its first incomplete await, so the four
            // OnStarted calls can be in progress at the same time.
            _appLifetime.ApplicationStarted.Register(async () =>
            {
                try
                {
                    await _triggeredActionsService.OnStarted(cancellationToken);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Fatal(ex, "Triggered actions service failed to start");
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
                    Serilog.Log.Fatal(ex, "Pre-process remediation actions service failed to start");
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
                    Serilog.Log.Fatal(ex, "Post-process remediation actions service failed to start");
                    _appLifetime.StopApplication();
                }
            });

            // Nothing is awaited here in practice; StartAsync completes before any of the services
            // has started.
            await Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.CompletedTask;
        }
    }
}
