/*
 * Reports this deployment's health to CM8 every 200 seconds, but only while the OCM record is
 * enrolled for CM8 and the database is up. Execute pushes the license status, works out a health
 * code from the deployed services, and posts it. It then records the connection status and any
 * rotated API key on the OCM record. The key is passed from call to call because each CM8 call can
 * return a replacement. The record is saved on both success and failure, so a rotated key is not
 * lost.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.health.status;
using jalridex.mdss.ocm;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class Cm8ReportJob(
  ICm8ApiClient cm8ApiClient,
  IOcmInformationRepository ocmInformationRepository,
  ISettingsRepository settingsRepository,
  IHealthChecker healthChecker,
  IMediator mediator,
  ITenantProvider tenantProvider
) : MultiTenantJob(mediator, tenantProvider), ICm8ReportJob
{
  private const int ServerUnavailableCode = 503;
  private const int OkCode = 200;

  protected override TimeSpan RunInterval => TimeSpan.FromSeconds(200);
  protected override string JobName => nameof(Cm8ReportJob);
  protected override bool UseSemaphore => true;

  protected override async Task DoJob(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    using (TimeMeasure.Start(GetJobTemplateLog())) await Execute(cancellationToken);
  }

  private async Task Execute(CancellationToken cancellationToken)
  {
    var ocmInformation = await Cm8JobHelpers.ValidateCm8EnrollmentAsync(
      settingsRepository, ocmInformationRepository, JobName, cancellationToken);
    if (ocmInformation is null)
      return;

    var databaseStatus = await healthChecker.GetDatabaseStatus(cancellationToken);
    // Returning here skips the repository update, so connection status and timestamps keep their
    // old values while the database is down.
    if (!databaseStatus.IsRunning)
    {
      Serilog.Log.Fatal("{JobName}: Database is down — skipping CM8 health report", JobName);
      return;
    }

    var apiKey = ocmInformation.ApiKey;
    var serverApi = ocmInformation.ServerApi;
    var deploymentId = ocmInformation.DeploymentId;

    try
    {
      apiKey = await Cm8JobHelpers.PushCm8LicenseStatusAsync(
        mediator, cm8ApiClient, serverApi, apiKey, deploymentId, JobName, cancellationToken);

      var (healthCode, healthDescription) = await DetermineHealth(cancellationToken);

      var updatedApiKey = await cm8ApiClient.PostHealthAsync(
        serverApi, apiKey, deploymentId, healthCode, [healthDescription], cancellationToken);
      if (updatedApiKey is not null)
        apiKey = updatedApiKey;

      Serilog.Log.Information(
        "{JobName}: CM8 health reported — code: {HealthCode}, description: {Description}",
        JobName, healthCode, healthDescription);

      if (!string.Equals(apiKey, ocmInformation.ApiKey, StringComparison.Ordinal))
        ocmInformation.ApiKey = apiKey;
      ocmInformation.LastServerConnection = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      ocmInformation.ConnectionStatus = ConnectionStatus.Connected;
    }
    catch (Exception ex)
    {
      // Any failure after enrollment, including one from the health post, marks the record
      // Disconnected. It still keeps the latest key, because an earlier call in the try may
      // already have rotated it.
      Serilog.Log.Error(ex, "{JobName}: Failed to send report to CM8", JobName);
      ocmInformation.ConnectionStatus = ConnectionStatus.Disconnected;
      if (!string.Equals(apiKey, ocmInformation.ApiKey, StringComparison.Ordinal))
        ocmInformation.ApiKey = apiKey;
    }

    await ocmInformationRepository.Update(ocmInformation, cancellationToken);
  }

  private async Task<(int HealthCode, string Description)> DetermineHealth(CancellationToken cancellationToken)
  {
    var statuses = (await healthChecker.GetStatusOfDeployedServices(cancellationToken)).ToList();
    // Only the first stopped service in list order is reported. With A running and B and C
    // stopped, the result is (503, "B is down"); an empty list gives (200, "Operational").
    var downService = statuses.Find(s => !s.IsRunning);
    return downService is not null
      ? (ServerUnavailableCode, $"{downService.Name} is down")
      : (OkCode, "Operational");
  }
}
