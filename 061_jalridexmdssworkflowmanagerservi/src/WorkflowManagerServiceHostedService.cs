using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Represents the Hosted Service responsible for interacting with IWorkflowManagerService.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
internal sealed class WorkflowManagerServiceHostedService : IHostedService
{
	private readonly IHostApplicationLifetime _appLifetime;
	private readonly IServiceProvider _serviceProvider;

	/// <summary>
	/// Initializes a new instance of the <see cref="WorkflowManagerServiceHostedService"/> class.
	/// </summary>
	/// <param name="appLifetime">The application host life time handle.</param>
	/// <param name="serviceProvider">The service provider that is required to call any events once this service starts.</param>
	public WorkflowManagerServiceHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider)
	{
		_appLifetime = appLifetime;
		_serviceProvider = serviceProvider;
	}

	/// <inheritdoc/>
	public async Task StartAsync(CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		Log.Information("Started");
		// Startup work is deferred until the host has fully started, so StartAsync returns at once
		// and does not block other hosted services. The services run in order: workflow manager,
		// then encryption, then telemetry; if one fails, the failure is logged and the later ones
		// still start. It captures the startup token, which may already be cancelled by the time
		// the callback runs.
		_appLifetime.ApplicationStarted.Register(async () =>
		{
			await StartSafely(nameof(IWorkflowManagerService), () => _serviceProvider.GetRequiredService<IWorkflowManagerService>().OnStarted(cancellationToken));
			await StartSafely(nameof(IEncryptionService), () => _serviceProvider.GetRequiredService<IEncryptionService>().OnStarted(cancellationToken));
			await StartSafely(nameof(IWorkflowManagerTelemetryService), () => _serviceProvider.GetRequiredService<IWorkflowManagerTelemetryService>().OnStarted(cancellationToken));
		});

		await Task.CompletedTask;
	}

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

	/// <inheritdoc/>
	public async Task StopAsync(CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		await Task.CompletedTask;
	}
}
