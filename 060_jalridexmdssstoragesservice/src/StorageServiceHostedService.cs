/*
 * Starts the storage-side services once the host reports it has fully started, rather than during
 * host startup. StartAsync only registers a callback on ApplicationStarted and returns. That
 * callback resolves each service from the root provider and calls its OnStarted, wrapping each
 * call so that a failure is logged instead of stopping the rest. Stopping does no work beyond the
 * token check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdss.storages.service
{
    [ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
    internal sealed class StorageServiceHostedService : IHostedService
    {
        private IHostApplicationLifetime _appLifetime;
        private IServiceProvider _serviceProvider;

        public StorageServiceHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider)
        {
            _appLifetime = appLifetime;
            _serviceProvider = serviceProvider;
        }
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Log.Information("Started");

            // Register takes a plain callback, so the host does not await this async lambda, and
            // StartAsync completes before any service has started.
            _appLifetime.ApplicationStarted.Register(async () =>
            {
                // The services start one after another in this order; if one fails, the failure is
                // logged and the later ones still start. The startup token is captured here and is
                // still used after StartAsync has returned.
                await StartSafely(nameof(IStoragesService), () => _serviceProvider.GetRequiredService<IStoragesService>().OnStarted(cancellationToken));
                await StartSafely(nameof(IGroupsService), () => _serviceProvider.GetRequiredService<IGroupsService>().OnStarted(cancellationToken));
                await StartSafely(nameof(IAccountsService), () => _serviceProvider.GetRequiredService<IAccountsService>().OnStarted(cancellationToken));
                await StartSafely(nameof(IAutodiscoveryService), () => _serviceProvider.GetRequiredService<IAutodiscoveryService>().OnStarted(cancellationToken));
                await StartSafely(nameof(IEncryptionService), () => _serviceProvider.GetRequiredService<IEncryptionService>().OnStarted(cancellationToken));
                await StartSafely(nameof(IStorageTelemetryService), () => _serviceProvider.GetRequiredService<IStorageTelemetryService>().OnStarted(cancellationToken));
            });
            await Task.CompletedTask;
        }
        /// <summary>
        /// Runs one start delegate and logs any exception under the given service name. Resolution
        /// failures from GetRequiredService happen inside the delegate, so they are caught here
        /// too.
        /// </summary>
        private static async Task StartSafely(string serviceName, Func<Task> start)
        {
            try
            {
                await start();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Service} failed to start", serviceName);
            }
        }
        /// <summary>
        /// Nothing registered in StartAsync is undone here; the method only throws if the token is
        /// already cancelled.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.CompletedTask;
        }
    }
}
