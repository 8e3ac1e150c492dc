/*
 * Hosts the remediation work as a generic-host service. StartAsync only logs and registers four
 * callbacks on ApplicationStarted, so the remediation, triggered, pre-process and post-process
 * services make their subscriptions after the host reports it has started rather than during
 * startup. Each callback catches its own failure, logs it as fatal and stops the whole
 * application; StopAsync does no cleanup.
 */
using Microsoft.Extensions.Hosting;
using jalridex.mdss.remediations;
using Serilog;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class RemediationsHostedService : IHostedService
    {
        private readonly IRemediationActionsService _remediationActionsService;
        private readonly ITriggeredActionsService _triggeredActionsService;
        private readonly IPreProcessRemediationActionsService _preProcessRemediationActionsService;
        private readonly IPostProcessRemediationActionsService _postProcessRemediationActionsService;
        private readonly IHostApplicationLifetime _appLifetime;

        /// <summary>
        /// All five dependencies are required; a missing one fails construction with its parameter
        /// name.
        /// </summary>
        public RemediationsHostedService(IRemediationActionsService remediationActionsService,
            ITriggeredActionsService triggeredActionsService,
            IPreProcessRemediationActionsService preProcessRemediationActionsService,
            IPostProcessRemediationActionsService postProcessRemediationActionsService,
            IHostApplicationLifetime appLifetime)
        {
            _remediationActionsService =
                remediationActionsService ?? throw new ArgumentNullException(nameof(remediationActionsService));
            _triggeredActionsService =
                triggeredActionsService ?? throw new ArgumentNullException(nameof(triggeredActionsService));
            _preProcessRemediationActionsService = preProcessRemediationActionsService ??
                                                   throw new ArgumentNullException(
                                                       nameof(preProcessRemediationActionsService));
            _postProcessRemediationActionsService = postProcessRemediationActionsService ??
                                                    throw new ArgumentNullException(
                                                        nameof(postProcessRemediationActionsService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Log.Information("Started");

            // The async lambdas become fire-and-forget callbacks: Register does not wait for them,
            // so the host never sees their outcome and only the catch inside observes a failure.
            _appLifetime.ApplicationStarted.Register(async () =>
            {
                try
                {
                    // The StartAsync token is captured here and used after StartAsync has already
                    // returned.
                    await _remediationActionsService.OnStarted(cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Fatal(ex, "Remediation actions service failed to start");
                    // One failing service stops the application even when the others started
                    // successfully.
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

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Nothing is unsubscribed or stopped here; only a token already cancelled throws.
            cancellationToken.ThrowIfCancellationRequested();

            await Task.CompletedTask;
        }
    }
}
