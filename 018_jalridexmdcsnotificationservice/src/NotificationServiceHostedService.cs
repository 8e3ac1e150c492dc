/*
 * Hosts the notification service in the generic host. Starting the host only schedules OnStarted
 * to run once the application has fully started, and stopping does nothing beyond a cancellation
 * check.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdcs.notification.service
{
    internal sealed class NotificationServiceHostedService : IHostedService
    {
        private readonly INotificationService _notificationService;
        private readonly IHostApplicationLifetime _appLifetime;

        public NotificationServiceHostedService(INotificationService notificationService, IHostApplicationLifetime appLifetime)
        {
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Log.Information("Started");

            // Subscribing is deferred to the ApplicationStarted callback, so event handlers begin
            // only after host startup completes. The startup token is captured here and passed on
            // to OnStarted.
            _appLifetime.ApplicationStarted.Register(() =>
            {
                _notificationService.OnStarted(cancellationToken);
            });

            await Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await Task.CompletedTask;
        }
    }
}
