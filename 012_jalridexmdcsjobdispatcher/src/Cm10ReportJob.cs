/*
 * Every 200 seconds the job validates CM10 enrollment, checks that the database is running, and
 * reports overall service health and then instance metadata to CM10. Outcomes are held in local
 * variables during the calls and applied at the end to a freshly read OcmInformation row. Only
 * LastServerConnection, ConnectionStatus and TokenRefreshedAt are written by this job. A
 * token-expired error clears TokenRefreshedAt, so the heartbeat job's refresh check treats the
 * token as due. A device-unmanaged error hands off to the unenrollment pipeline and skips the
 * save.
 */
using System.Globalization;
using System.Net;
using MediatR;
using Serilog;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.health.status;
using jalridex.mdss.ocm;
using ILogger = Serilog.ILogger;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// CM10 health and instance info reporter: pushes health status and instance
/// metadata to CM10 every 200 seconds (longer than the 60s heartbeat interval).
/// </summary>
internal sealed class Cm10ReportJob(
    ICm10ApiClient cm10ApiClient,
    IOcmInformationRepository ocmInformationRepository,
    ISettingsRepository settingsRepository,
    IHealthChecker healthChecker,
    IUnEnrollmentPipeline unEnrollmentPipeline,
    IMediator mediator,
    ITenantProvider? tenantProvider) : MultiTenantJob(mediator, tenantProvider), ICm10ReportJob
{
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(200);
    protected override string JobName => "Cm10ReportJob";
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        var ocmInformation = await Cm10JobHelpers.ValidateCm10EnrollmentAsync(
            settingsRepository, ocmInformationRepository, JobName, cancellationToken);
        if (ocmInformation is null) return;

        var dbCheck = await healthChecker.GetDatabaseStatus(cancellationToken);
        // A down database ends the run before any CM10 call and before the final read and update.
        if (!dbCheck.IsRunning) {
            Log.Fatal("{JobName}: Database is down — skipping CM10 health report", JobName);
            return;
        }

        // Stays null unless both CM10 calls succeed, so a failed run leaves the stored
        // LastServerConnection untouched.
        long? newLastServerConnection = null;
        bool clearTokenRefreshedAt = false;
        // Assigned on every path that reaches the save; the unmanaged path returns first.
        ConnectionStatus newConnectionStatus;

        try
        {
            var (healthStatusCode, healthDescription) = await DetermineHealth(cancellationToken);

            await cm10ApiClient.PostHealthAsync(
                ocmInformation.ServerApi!,
                ocmInformation.AgentToken!,
                new Cm10HealthRequest
                {
                    Status = healthStatusCode,
                    Description = new[] { healthDescription }
                },
                cancellationToken);

            Log.Information("{JobName}: CM10 health reported — status: {Status}, description: {Description}",
                JobName, healthStatusCode, healthDescription);

            // Instance info goes out only after the health POST succeeds. The version falls back
            // to "1.0.0" when MDSS_VERSION is unset.
            var version = Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0";
            // InstanceId is non-blank because enrollment validation checks it; DeploymentId may be
            // null.
            var instanceInfo = BuildInstanceInfo(ocmInformation.InstanceId!, ocmInformation.DeploymentId, version);

            await cm10ApiClient.PutInstanceInfoAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, instanceInfo, cancellationToken);

            newLastServerConnection = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            newConnectionStatus = ConnectionStatus.Connected;
        }
        catch (Cm10DeviceUnmanagedException ex)
        {
            Log.Error(ex, "{JobName}: Device unmanaged (403002) — auto-unenrolling", JobName);
            // The pipeline gets the record read at validation time, and the return skips the save
            // below.
            await unEnrollmentPipeline.Handle(new UnEnrollmentPipelineCommandRequest
            {
                PrefetchedOcmInformation = ocmInformation
            }, cancellationToken);
            return;
        }
        catch (Cm10TokenExpiredException ex)
        {
            Log.Error(ex, "{JobName}: Token expired (401) — will refresh on next heartbeat cycle", JobName);
            clearTokenRefreshedAt = true;
            newConnectionStatus = ConnectionStatus.InvalidToken;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "{JobName}: Failed to send report to CM10", JobName);
            newConnectionStatus = ConnectionStatus.Disconnected;
        }

        // Read the DB in one query and update in one query to minimise round trips.
        var ocmInformationToSave = await ocmInformationRepository.GetFirst(cancellationToken) ?? ocmInformation;
        if (newLastServerConnection != null)
        {
            ocmInformationToSave.LastServerConnection = newLastServerConnection.Value;
        }
        ocmInformationToSave.ConnectionStatus = newConnectionStatus;
        if (clearTokenRefreshedAt) ocmInformationToSave.TokenRefreshedAt = null;
        await ocmInformationRepository.Update(ocmInformationToSave, cancellationToken);
    }

    /// <summary>
    /// Picks the first service that is not running, in list order. With A running and B down the
    /// result is ("503", "B is down"); an empty list or all services running gives ("200",
    /// "Operational").
    /// </summary>
    private async Task<(string statusCode, string description)> DetermineHealth(
        CancellationToken cancellationToken)
    {
        // check all services if they are running or not - if any service is not running we consider the service to not be healthy.
        var serviceStatuses = (await healthChecker.GetStatusOfDeployedServices(cancellationToken)).ToList();
        var downService = serviceStatuses.Find(s => !s.IsRunning);

        if (downService != null)
            return ("503", $"{downService.Name} is down");

        return ("200", "Operational");
    }

    /// <summary>
    /// Platform is "windows" only for Win32NT and "linux" for every other PlatformID. Timestamp is
    /// Unix seconds formatted with the invariant culture.
    /// </summary>
    private static Cm10InstanceInfo BuildInstanceInfo(
        string instanceId, string? deploymentId, string version)
    {
        return new Cm10InstanceInfo
        {
            InstanceId = instanceId,
            DeploymentId = deploymentId,
            Version = version,
            Platform = Environment.OSVersion.Platform == PlatformID.Win32NT ? "windows" : "linux",
            SystemInfo = new Cm10SystemInfo
            {
                Hostname = Dns.GetHostName(),
                Os = new Cm10OsInfo
                {
                    Name = Environment.OSVersion.Platform.ToString(),
                    Version = Environment.OSVersion.Version.ToString()
                }
            },
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)
        };
    }
    
}
