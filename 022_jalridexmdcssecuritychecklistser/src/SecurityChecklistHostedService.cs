/*
 * Connects the checklist service to the host lifetime, so that its event subscriptions start only
 * once the host reports that it has fully started.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdcs.security.checklist.service
{
    public sealed class SecurityChecklistHostedService : IHostedService
    {
        private readonly ISecurityChecklistService _securityChecklistService;
        private readonly IHostApplicationLifetime _appLifetime;

        public SecurityChecklistHostedService(ISecurityChecklistService securityChecklistService, IHostApplicationLifetime appLifetime)
        {
            _securityChecklistService = securityChecklistService ?? throw new ArgumentNullException(nameof(securityChecklistService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        /// <summary>
        /// StartAsync only registers a callback and returns, so host startup does not wait on the
        /// subscriptions.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Log.Information("Started");

            // Here we will subscribe to the events
            _appLifetime.ApplicationStarted.Register(() =>
            {
                // The callback captures the token that was passed to StartAsync, and OnStarted
                // checks that token first.
                _securityChecklistService.OnStarted(cancellationToken);

            });
            await Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Stopping does nothing beyond the cancellation check; no subscriptions are removed
            // here.
            await Task.CompletedTask;
        }
    }
}
