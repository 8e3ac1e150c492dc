/*
 * Hooks four remediation services into the host lifecycle. StartAsync only registers a callback,
 * so their OnStarted calls run once the host raises ApplicationStarted. If any of them throws, the
 * error is logged as fatal and the whole application is asked to stop.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// Subscribes the remediation, triggered-action and pre/post-process services once the host has started.
    /// </summary>
    internal sealed class RemediationsHostedService(IRemediationActionsService remediationActionsService, ITriggeredActionsService triggeredActionsService,
        IPreProcessRemediationActionsService preProcessRemediationActionsService, IPostProcessRemediationActionsService postProcessRemediationActionsService,
        IHostApplicationLifetime appLifetime) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Log.Information("Started");
            // The calls run one after another in a fixed order, so a failure in one skips the ones
            // after it. They reuse the token captured from StartAsync, not a token tied to
            // ApplicationStarted.
            appLifetime.ApplicationStarted.Register(async () =>
            {
                try
                {
                    await remediationActionsService.OnStarted(cancellationToken);
                    await triggeredActionsService.OnStarted(cancellationToken);
                    await preProcessRemediationActionsService.OnStarted(cancellationToken);
                    await postProcessRemediationActionsService.OnStarted(cancellationToken);
                }
                catch (Exception ex)
                {
                    Log.Fatal(ex, "Unable to subscribe the remediation services");
                    appLifetime.StopApplication();
                }
            });
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
