/*
 * Keeps each vPack configuration type in step with CM8 every 30 seconds and makes sure CM8 holds
 * the vPack for the running build. After enrollment validation and the license push, each config
 * type is compared by hash. When the hash has changed, or no hash was stored yet, the remote copy
 * is fetched and imported, the local config is pushed, and the remote hash is stored. Each CM8
 * call's returned key replaces the previous one for the next call, and the OCM record is saved
 * whether the cycle succeeds or fails.
 */
using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.ocm;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class Cm8SyncConfigJob(
  ICm8ApiClient cm8ApiClient,
  IVPackConfigService vPackConfigService,
  IOcmInformationRepository ocmInformationRepository,
  ISettingsRepository settingsRepository,
  IMediator mediator,
  ITenantProvider tenantProvider
) : MultiTenantJob(mediator, tenantProvider), ICm8SyncConfigJob
{
  protected override TimeSpan RunInterval => TimeSpan.FromSeconds(30);
  protected override string JobName => nameof(Cm8SyncConfigJob);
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

    var apiKey = ocmInformation.ApiKey;
    var serverApi = ocmInformation.ServerApi;
    var deploymentId = ocmInformation.DeploymentId;

    try
    {
      apiKey = await Cm8JobHelpers.PushCm8LicenseStatusAsync(
        mediator, cm8ApiClient, serverApi, apiKey, deploymentId, JobName, cancellationToken);

      // anyFirstSync is true when any type had no stored hash yet, and it forces a vPack upload
      // below.
      var (syncedApiKey, anyFirstSync) = await SyncAllConfigTypesAsync(serverApi, apiKey, deploymentId, ocmInformation, cancellationToken);
      apiKey = syncedApiKey;

      // Always ensure vPack is uploaded, not just on first config sync
      apiKey = await EnsureVPackUploadedAsync(serverApi, apiKey, deploymentId, anyFirstSync, cancellationToken);

      if (!string.Equals(apiKey, ocmInformation.ApiKey, StringComparison.Ordinal))
        ocmInformation.ApiKey = apiKey;

      // Both timestamps share one value and are set only when every step above completes. vPack
      // failures are caught inside EnsureVPackUploadedAsync and never reach the catch here.
      var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      ocmInformation.LastServerConnection = now;
      ocmInformation.LastConfigurationSync = now;
      ocmInformation.ConnectionStatus = ConnectionStatus.Connected;
    }
    catch (Exception ex)
    {
      Serilog.Log.Error(ex, "{JobName}: Failed during config sync cycle", JobName);
      ocmInformation.ConnectionStatus = ConnectionStatus.Disconnected;
      if (!string.Equals(apiKey, ocmInformation.ApiKey, StringComparison.Ordinal))
        ocmInformation.ApiKey = apiKey;
    }

    await ocmInformationRepository.Update(ocmInformation, cancellationToken);
  }

  private async Task<(string? ApiKey, bool AnyFirstSync)> SyncAllConfigTypesAsync(string serverApi, string apiKey, string deploymentId, OcmInformation ocmInformation, CancellationToken cancellationToken)
  {
    var anyFirstSync = false;
    // Enum.GetValues returns members in ascending numeric order, so types sync in that order. A
    // throw partway through leaves the later types unsynced this cycle.
    foreach (var configType in Enum.GetValues<VPackConfigType>())
    {
      var (updatedApiKey, wasFirstSync) = await SyncSingleConfigTypeAsync(serverApi, apiKey, deploymentId, configType, ocmInformation, cancellationToken);
      apiKey = updatedApiKey;
      if (wasFirstSync)
        anyFirstSync = true;
    }
    return (apiKey, anyFirstSync);
  }

  private async Task<(string? ApiKey, bool WasFirstSync)> SyncSingleConfigTypeAsync(
    string serverApi, string apiKey, string deploymentId,
    VPackConfigType configType, OcmInformation ocmInformation, CancellationToken cancellationToken)
  {
    var configNumber = (int)configType;
    var (etag, updatedKey) = await cm8ApiClient.HeadConfigHashAsync(
      serverApi, apiKey, deploymentId, configNumber, cancellationToken);
    if (updatedKey is not null)
      apiKey = updatedKey;

    var storedHash = OcmHashHelpers.GetStoredHash(ocmInformation, configType);
    var isFirstSync = storedHash is null;

    // A type is skipped only when the remote hash matches the stored one and a hash was stored
    // before. With no stored hash and a null etag, the two compare equal, but the type still syncs
    // as a first sync.
    if (string.Equals(etag, storedHash, StringComparison.Ordinal) && !isFirstSync)
      return (apiKey, false);

    // With a null etag, nothing is fetched or imported. The local config is still pushed, and the
    // null etag is handed to UpdateStoredHash.
    if (etag is not null)
      apiKey = await FetchAndImportConfigAsync(serverApi, apiKey, deploymentId, configNumber, configType, cancellationToken);

    // The local config is read only after any import has finished.
    var localConfigs = await vPackConfigService.GetConfig(configType, cancellationToken);
    var newKey = await cm8ApiClient.PutConfigAsync(
      serverApi, apiKey, deploymentId, configNumber, localConfigs, cancellationToken);
    if (newKey is not null)
      apiKey = newKey;

    OcmHashHelpers.UpdateStoredHash(ocmInformation, configType, etag);

    return (apiKey, isFirstSync);
  }

  private async Task<string?> FetchAndImportConfigAsync(
    string serverApi, string apiKey, string deploymentId,
    int configNumber, VPackConfigType configType, CancellationToken cancellationToken)
  {
    var (remoteConfig, fetchedKey) = await cm8ApiClient.GetConfigAsync(
      serverApi, apiKey, deploymentId, configNumber, cancellationToken);
    if (fetchedKey is not null)
      apiKey = fetchedKey;

    // A null body leaves the local config as it is, but the possibly rotated key is still
    // returned.
    if (remoteConfig is not null)
      await vPackConfigService.ImportConfig(configType, remoteConfig, cancellationToken);

    return apiKey;
  }

  private async Task<string?> EnsureVPackUploadedAsync(
    string serverApi, string apiKey, string deploymentId,
    bool anyFirstSync, CancellationToken cancellationToken)
  {
    try
    {
      // The build version comes from MDSS_VERSION and falls back to "1.0.0" when the variable is
      // unset. Errors below are only logged, and the key from any call that succeeded is still
      // returned.
      var buildVersion = Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0";
      var (isUploaded, currentVersion, versionKey) = await cm8ApiClient.CheckVPackVersionAsync(
        serverApi, apiKey, deploymentId, cancellationToken);
      if (versionKey is not null)
        apiKey = versionKey;
      // Upload when CM8 reports nothing uploaded, reports no version, or reports a version other
      // than the build's. Also upload when any config type synced for the first time this cycle.
      if (!isUploaded || currentVersion == null || currentVersion != buildVersion || anyFirstSync)
      {
        var uploadKey = await cm8ApiClient.UploadVPackAsync(
          serverApi, apiKey, deploymentId, cancellationToken);
        if (uploadKey is not null)
          apiKey = uploadKey;
      }
    }
    catch (Exception ex)
    {
      Serilog.Log.Warning(ex, "{JobName}: vPack check/upload failed — will retry next cycle", JobName);
    }
    return apiKey;
  }
}
