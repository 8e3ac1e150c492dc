/*
 * Starts the load balancer without holding up host start-up: StartAsync only schedules the work
 * and returns. Stopping is left to the ApplicationStopping token handed to that work.
 */
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdcs.load.balancer.service
{
    internal sealed class LoadBalancerHostedService : IHostedService
    {
        private readonly ILoadBalancerService _loadBalancerService;
        private readonly IHostApplicationLifetime _appLifetime;

        public LoadBalancerHostedService(ILoadBalancerService loadBalancerService, IHostApplicationLifetime appLifetime)
        {
            _loadBalancerService = loadBalancerService ?? throw new ArgumentNullException(nameof(loadBalancerService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            Log.Information("Started");
            // The callback fires once the host has fully started. OnStarted receives
            // ApplicationStopping as its token, so the subscriptions end with the app. A fault is
            // only logged as Fatal and not rethrown, so the host keeps running without the
            // subscriptions.
            _appLifetime.ApplicationStarted.Register(() => _loadBalancerService.OnStarted(_appLifetime.ApplicationStopping)
                .ContinueWith(t => Log.Fatal(t.Exception, "Load balancer service failed to start"), TaskContinuationOptions.OnlyOnFaulted));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
