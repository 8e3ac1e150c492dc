/*
 * Connects the generic host to the discovery service. StartAsync only logs and registers a
 * callback on ApplicationStarted, so OnStarted runs after the host reports it has started.
 * StopAsync does nothing beyond its cancellation check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;

namespace jalridex.mdcs.discovery.service
{
    internal sealed class DiscoveryServiceHostedService : IHostedService
    {
        private readonly IDiscoveryService _discoveryService;
        private readonly IHostApplicationLifetime _appLifetime;

        public DiscoveryServiceHostedService(IDiscoveryService discoveryService, IHostApplicationLifetime appLifetime)
        {
            _discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
        }

        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ServiceLogger.Log(LoggerName.Both,
                "Started");

            // The callback is an async void lambda that the host does not await, so any exception
            // from OnStarted has to be caught here; it is logged to the Discovery logger. The
            // StartAsync token is captured and passed on.
            _appLifetime.ApplicationStarted.Register(async () =>
            {
                try
                {
                    await _discoveryService.OnStarted(cancellationToken);
                }
                catch (Exception e)
                {
                    ServiceLogger.LogException(LoggerName.Discovery, "Discovery service failed to start", e);
                }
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
