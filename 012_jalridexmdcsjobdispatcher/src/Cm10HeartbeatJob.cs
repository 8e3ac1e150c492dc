/*
 * Every 60 seconds the job loads the validated CM10 enrollment record, refreshes the agent token
 * when due, and sends a heartbeat. It compares the hashes in the reply with the stored ones to
 * decide whether to reload the general config intervals, resync the VPACK slot configs, or fetch
 * and run pending commands. All steps share one OcmInformation instance and change it in place, so
 * later steps see earlier changes; Execute writes it back once at the end. The outcome becomes a
 * ConnectionStatus: Connected on success, InvalidToken on a token-expired exception, and
 * Disconnected on any other exception. A device-unmanaged exception instead hands the record to
 * the unenrollment pipeline and skips the save.
 */
using System.ComponentModel;
using MediatR;
using Serilog;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.ocm;
using ILogger = Serilog.ILogger;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// CM10 heartbeat job: polls CM10 for configuration and command updates every 60 seconds.
/// Handles VPACK exists/upload/get, verbose config, command execution, token refresh,
/// and auto-unenroll on 403002 (device unmanaged).
/// </summary>
internal sealed class Cm10HeartbeatJob(
    ICm10ApiClient cm10ApiClient,
    IVPackConfigService vPackConfigService,
    IOcmInformationRepository ocmInformationRepository,
    ISettingsRepository settingsRepository,
    IUnEnrollmentPipeline unEnrollmentPipeline,
    IMediator mediator,
    ITenantProvider? tenantProvider) : MultiTenantJob(mediator, tenantProvider), ICm10HeartbeatJob
{
    /// <summary>
    /// Age in days at which the token is refreshed. Six days is 518400 seconds, and
    /// RefreshTokenIfNeeded compares against it with &gt;=.
    /// </summary>
    private const int TokenRefreshThresholdDays = 6;

    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(60);
    protected override string JobName => "Cm10HeartbeatJob";
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // When no usable record comes back, the job returns before the try, so nothing is saved
        // and the connection status is not touched.
        var ocmInformation = await Cm10JobHelpers.ValidateCm10EnrollmentAsync(
            settingsRepository, ocmInformationRepository, JobName, cancellationToken);
        if (ocmInformation is null) return;

        try
        {
            // The refresh runs before the heartbeat, so every later call in this cycle uses the
            // possibly replaced AgentToken from the same instance.
            ocmInformation = await RefreshTokenIfNeeded(ocmInformation, cancellationToken);

            // ServerApi and AgentToken are non-blank here because CheckOcmFields is part of the
            // enrollment check. The stored hashes are sent along, and the hashes in the reply are
            // compared with them below.
            var heartbeat = await cm10ApiClient.SendHeartbeatAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!,
                ocmInformation.ConfHash, ocmInformation.VpackHash,
                cancellationToken);

            if (heartbeat is null)
            {
                Log.Warning("{JobName}: Heartbeat returned null — skipping cycle", JobName);
                // Returning here exits Execute, so the Update at the end is skipped for this
                // cycle, even if a token refresh has just happened.
                return;
            }

            // One timestamp taken before the sync steps is used for both LastServerConnection and
            // LastConfigurationSync.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Sync conf hash + general config if hash changed or never fetched
            var confHashChanged = !string.Equals(heartbeat.ConfHash, ocmInformation.ConfHash, StringComparison.Ordinal)
                                  && heartbeat.ConfHash != null;
            // Intervals count as missing only when both are null. If one of them is set, only a
            // conf hash change triggers the reload.
            var intervalMissing = ocmInformation.HeartbeatIntervalSeconds is null
                                  && ocmInformation.FetchConfigIntervalSeconds is null;

            if (confHashChanged || intervalMissing)
            {
                var config = await cm10ApiClient.GetGeneralConfigAsync(
                    ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);

                // If the config or its Interval is null, the intervals keep their old values, yet
                // ConfHash below is still replaced. The reload then recurs only if the hash
                // changes again or both intervals are still null.
                if (config?.Interval is not null)
                {
                    ocmInformation.HeartbeatIntervalSeconds = config.Interval.Heartbeat;
                    ocmInformation.FetchConfigIntervalSeconds = config.Interval.FetchConfig;
                }
                // When the block was entered only through intervalMissing and the heartbeat
                // carries no conf hash, this stores null.
                ocmInformation.ConfHash = heartbeat.ConfHash;
            }

            // Sync VPack if hash changed or never synced
            var vpackHashChanged = !string.Equals(heartbeat.VpackHash, ocmInformation.VpackHash, StringComparison.Ordinal)
                                   && heartbeat.VpackHash != null;
            // A null stored hash forces a sync even when the heartbeat reports no VPACK hash.
            var vpackNotSet = ocmInformation.VpackHash is null;

            if (vpackHashChanged || vpackNotSet)
            {
                await SyncVPackAsync(ocmInformation, cancellationToken);
                // Set only after SyncVPackAsync returns without throwing. If both hashes are null,
                // the stored hash stays null and the sync repeats next cycle.
                ocmInformation.VpackHash = heartbeat.VpackHash ?? ocmInformation.VpackHash;
            }

            // Process pending commands from CM10
            if (heartbeat.HasCommand)
            {
                await ProcessCommandsAsync(ocmInformation, cancellationToken);
            }

            // These three are set only when every step above has finished. After any exception the
            // previous timestamps remain.
            ocmInformation.LastServerConnection = now;
            ocmInformation.LastConfigurationSync = now;
            ocmInformation.ConnectionStatus = ConnectionStatus.Connected;
        }
        catch (Cm10DeviceUnmanagedException ex)
        {
            Log.Error(ex, "{JobName}: Device unmanaged (403002) — auto-unenrolling", JobName);
            // The pipeline gets the in-memory record, including changes made earlier this cycle
            // such as a refreshed token. The return skips the Update below.
            await unEnrollmentPipeline.Handle(new UnEnrollmentPipelineCommandRequest
            {
                PrefetchedOcmInformation = ocmInformation
            }, cancellationToken);
            return;
        }
        catch (Cm10TokenExpiredException ex)
        {
            Log.Error(ex, "{JobName}: Token expired (401) — will attempt refresh next cycle", JobName);
            ocmInformation.TokenRefreshedAt = null; // force refresh next cycle
            // Saved by the Update below together with any changes made before the exception.
            ocmInformation.ConnectionStatus = ConnectionStatus.InvalidToken;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "{JobName}: Unexpected error during heartbeat cycle", JobName);
            // Any other failure is stored as Disconnected, and the row is still saved with
            // whatever changes were made before the throw.
            ocmInformation.ConnectionStatus = ConnectionStatus.Disconnected;
        }

        // Reached after success and after the token-expired and general catches. It saves this
        // cycle's changed instance, not a fresh read.
        await ocmInformationRepository.Update(ocmInformation, cancellationToken);
    }

    /// <summary>
    /// Refreshes when TokenRefreshedAt is null or at least six days old. For example, a refresh
    /// stamped at 1000000 with now at 1518400 gives exactly 518400, which meets the threshold. A
    /// null response or a null token leaves the old token and timestamp in place, so the check
    /// fires again next cycle.
    /// </summary>
    private async Task<OcmInformation> RefreshTokenIfNeeded(
        OcmInformation ocmInformation, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var thresholdSeconds = (long)TimeSpan.FromDays(TokenRefreshThresholdDays).TotalSeconds;

        var needsRefresh = !ocmInformation.TokenRefreshedAt.HasValue
                           || (now - ocmInformation.TokenRefreshedAt.Value) >= thresholdSeconds;

        if (!needsRefresh) return ocmInformation;

        var response = await cm10ApiClient.RefreshTokenAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);

        if (response?.AgentToken != null)
        {
            ocmInformation.AgentToken = response.AgentToken;
            ocmInformation.TokenRefreshedAt = now;
            Log.Information("{JobName}: CM10 agent token refreshed", JobName);
        }

        return ocmInformation;
    }

    private async Task SyncVPackAsync(OcmInformation ocmInformation, CancellationToken cancellationToken)
    {
        // The version given to the existence check comes from the MDSS_VERSION environment
        // variable, or "1.0.0" when it is unset.
        var cm10Version = Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0";

        // 1. Check if VPACK already exists on CM10
        var vpackExists = await cm10ApiClient.CheckVPackExistsAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!, cm10Version, cancellationToken);

        // The upload happens only when CM10 reports the version as missing; the verbose config
        // check below runs either way.
        if (!vpackExists)
        {
            // 2. Upload our VPACK if CM10 doesn't have it
            await cm10ApiClient.UploadVPackAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);
        }

        // 3. Compare verbose configs if hash differs
        var vconf = await cm10ApiClient.GetVConfAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!,
            ocmInformation.ConfHash, cancellationToken);


        // GetVConfAsync receives ConfHash, which Execute may already have replaced with the
        // heartbeat's value. Without a HashesDif list, no slot is synced.
        if (vconf?.HashesDif is null) return;

        // 4. Sync configs that differ from CM10
        foreach (var slotHash in vconf.HashesDif)
        {
            // Slots with no name, or with no VPackConfigType mapping, are skipped. The remaining
            // slots are synced one after another in list order.
            if (slotHash.Slot is null ||
                !Cm10ConfigSlotMapping.TryGetConfigType(slotHash.Slot, out var configType))
                continue;

            await SyncSlotAsync(ocmInformation, configType, slotHash.Slot, slotHash.Hash, cancellationToken);
        }
    }

    /// <summary>
    /// Takes one of two paths. If CM10 returns nothing, or IsConfigEmpty holds for this type, the
    /// local config is pushed up unchanged. Otherwise CM10's config is imported locally, then the
    /// merged local config is read back and pushed. Either way, the stored hash for the type
    /// becomes the hash the PUT returns, or the diff's cm10Hash when that is null.
    /// </summary>
    private async Task SyncSlotAsync(
        OcmInformation ocmInformation,
        VPackConfigType configType,
        string slotName,
        string? cm10Hash,
        CancellationToken cancellationToken)
    {
        var cm10Config = await cm10ApiClient.GetSlotConfigAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!, slotName, cancellationToken);

        // IsConfigEmpty throws for config types it does not list. That exception reaches Execute's
        // general catch and marks the cycle Disconnected.
        if (cm10Config is null || IsConfigEmpty(cm10Config, configType))
        {
            // CM10 doesn't have this config — push our local config up
            var localConfig = await vPackConfigService.GetConfig(configType, cancellationToken);
            var newHash = await cm10ApiClient.PutSlotConfigAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!,
                slotName, localConfig, cm10Hash, cancellationToken);
            OcmHashHelpers.UpdateStoredHash(ocmInformation, configType, newHash ?? cm10Hash);
            return;
        }

        // Apply CM10's config to local MDSS via VPackConfigService (no direct repo access)
        var applied = await vPackConfigService.ImportConfig(configType, cm10Config, cancellationToken);

        // The push below happens whether or not ImportConfig reports that it applied anything.
        if (applied)
        {
            Log.Information("{JobName}: Applied CM10 config for slot {Slot}", JobName, slotName);
        }

        // Read the merged local config back and push it to CM10
        var localConfigAfterMerge = await vPackConfigService.GetConfig(configType, cancellationToken);
        var receivedHash = await cm10ApiClient.PutSlotConfigAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!,
            slotName, localConfigAfterMerge, cm10Hash, cancellationToken);

        OcmHashHelpers.UpdateStoredHash(ocmInformation, configType, receivedHash ?? cm10Hash);
    }

    /// <summary>
    /// All non-null command IDs are acknowledged in one call before any command runs. Each outcome
    /// is then sent separately through PutCommandResultAsync.
    /// </summary>
    private async Task ProcessCommandsAsync(OcmInformation ocmInformation, CancellationToken cancellationToken)
    {
        var commands = await cm10ApiClient.GetCommandsAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);

        if (commands.Count == 0) return;

        var commandIds = commands.Select(c => c.CommandID).Where(id => id != null).ToList();
        await cm10ApiClient.AckCommandsAsync(
            ocmInformation.ServerApi!, ocmInformation.AgentToken!, commandIds!, cancellationToken);

        foreach (var command in commands)
        {
            // Commands without an ID are neither acknowledged nor executed.
            if (command.CommandID is null) continue;
            // Each command gets its own execution timestamp, taken just before dispatch.
            var executedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Code 803 goes to HandleGetLicenseCommandAsync and 804 goes to
            // HandleDeactivateLicenseCommandAsync. Any other code is reported as failed, with the
            // code in ExtraInfo.
            switch (command.CommandCode)
            {
                case 803:
                    await HandleGetLicenseCommandAsync(ocmInformation, command.CommandID, executedAt, cancellationToken);
                    break;

                case 804:
                    await HandleDeactivateLicenseCommandAsync(ocmInformation, command.CommandID, executedAt, cancellationToken);
                    break;

                default:
                    Log.Warning("{JobName}: Unknown command code {CommandCode} — reporting as failed", JobName, command.CommandCode);
                    // An exception from this report is not caught here. It ends command processing
                    // and reaches Execute's catch.
                    await cm10ApiClient.PutCommandResultAsync(
                        ocmInformation.ServerApi!, ocmInformation.AgentToken!,
                        command.CommandID,
                        new Cm10CommandResult { Status = "failed", ExtraInfo = $"Unknown command code: {command.CommandCode}", ExecutedAt = executedAt },
                        cancellationToken);
                    break;
            }
        }
    }

    /// <summary>
    /// Fetches the license from CM10 and, when one comes back, passes both tuple items to
    /// PutLicenseAsync; a null license still reports success. Any exception is reported as failed
    /// with its message. A failure to report is only logged, so the loop moves on to the next
    /// command.
    /// </summary>
    private async Task HandleGetLicenseCommandAsync(
        OcmInformation ocmInformation, string commandId, long executedAt, CancellationToken cancellationToken)
    {
        try
        {
            var cm10License = await cm10ApiClient.GetLicenseAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);

            if (cm10License is not null)
            {
                await cm10ApiClient.PutLicenseAsync(
                    ocmInformation.ServerApi!, ocmInformation.AgentToken!,
                    cm10License.Value.Item1,
                    cm10License.Value.Item2,
                    cancellationToken);
            }
            await cm10ApiClient.PutCommandResultAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, commandId,
                new Cm10CommandResult { Status = "succeeded", ExecutedAt = executedAt },
                cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "{JobName}: GET_LICENSE command failed", JobName);
            try
            {
                await cm10ApiClient.PutCommandResultAsync(
                    ocmInformation.ServerApi!, ocmInformation.AgentToken!, commandId,
                    new Cm10CommandResult { Status = "failed", ExtraInfo = ex.Message, ExecutedAt = executedAt },
                    cancellationToken);
            }
            catch (Exception reportEx)
            {
                Log.Warning(reportEx, "{JobName}: Failed to report GET_LICENSE command result for commandId={CommandId}", JobName, commandId);
            }
        }
    }

    /// <summary>
    /// Uses the same reporting pattern as the get-license handler: success once DeleteLicenseAsync
    /// completes, otherwise a failed result carrying the exception message. Errors while reporting
    /// are logged and not rethrown.
    /// </summary>
    private async Task HandleDeactivateLicenseCommandAsync(
        OcmInformation ocmInformation, string commandId, long executedAt, CancellationToken cancellationToken)
    {
        try
        {
            await cm10ApiClient.DeleteLicenseAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, cancellationToken);

            await cm10ApiClient.PutCommandResultAsync(
                ocmInformation.ServerApi!, ocmInformation.AgentToken!, commandId,
                new Cm10CommandResult { Status = "succeeded", ExecutedAt = executedAt },
                cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "{JobName}: DEACTIVATE_LICENSE command failed", JobName);
            try
            {
                await cm10ApiClient.PutCommandResultAsync(
                    ocmInformation.ServerApi!, ocmInformation.AgentToken!, commandId,
                    new Cm10CommandResult { Status = "failed", ExtraInfo = ex.Message, ExecutedAt = executedAt },
                    cancellationToken);
            }
            catch (Exception reportEx)
            {
                Log.Warning(reportEx, "{JobName}: Failed to report DEACTIVATE_LICENSE command result for commandId={CommandId}", JobName, commandId);
            }
        }
    }

    /// <summary>
    /// ScanServer counts as empty only when instances, pools and workflows are all null; every
    /// other listed type checks a single property. Empty but non-null values count as present.
    /// </summary>
    private static bool IsConfigEmpty(OcmConfigs config, VPackConfigType configType) => configType switch
    {
        VPackConfigType.ScanServer => config.ScanInstances == null &&
                                      config.ScanPools == null &&
                                      config.Workflows == null,
        VPackConfigType.Storage => config.Storages == null,
        VPackConfigType.MailServer => config.SmtpSettings == null,
        VPackConfigType.NotificationCenter => config.NotificationsSettings == null,
        VPackConfigType.RetentionSettings => config.RetentionSettings == null,
        VPackConfigType.LogManager => config.ExternalLoggers == null,
        VPackConfigType.UserAccounts => config.Users == null,
        VPackConfigType.License =>
            config.LicenseSettings == null,
        _ => throw new InvalidEnumArgumentException(
            nameof(configType),
            (int)configType,
            typeof(VPackConfigType))
    };
    
}
