/*
 * Imports an exported settings JSON in a fixed order: upgrade the JSON, deserialize it, activate a
 * license if a key is present, then import Core servers, core pools, storages, SMTP settings and
 * email notification settings. Upgrade, deserialization or activation failures return a failure
 * response before any data is written. Later problems, such as a Core server import error or a
 * storage that fails to persist, are only logged, and the result is still Success. The core pool
 * step returns the IDs of empty pools, and the storage step uses them to skip storages bound to
 * those pools.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Implements <see cref="IImportSettingsPipeline"/> to import settings pipeline.
/// </summary>
public sealed class ImportSettingsPipeline : IImportSettingsPipeline
{
    /// <summary>
    /// Sends the Core server, core pool and storage-persist sub-requests, and publishes the
    /// per-storage notifications.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Rewrites older exported JSON into the current shape and signals failure with
    /// ImportConfigUpgradeException.
    /// </summary>
    private readonly IImportConfigUpgrader _importConfigUpgrader;
    private readonly ILicensingCommandFactory _licensingCommandFactory;
    private readonly IStorageProvider _storageProvider;
    private readonly ISmtpProvider _smtpProvider;
    private readonly IEmailNotificationsProvider _emailNotificationsProvider;
    /// <summary>
    /// Builds a per-storage query that detects a clash with an existing storage. Unlike the ID
    /// lookup, a clash leads to renaming rather than skipping.
    /// </summary>
    private readonly IStorageIdentityQueryFactory _storageIdentityQueryFactory;

    /// <summary>
    /// Initialize a new instance of <see cref="ImportSettingsPipeline"/> class.
    /// </summary>
    /// <param name="mediator"><see cref="IMediator"/>.</param>
    /// <param name="importConfigUpgrader"><see cref="IImportConfigUpgrader"/></param>
    /// <param name="licensingCommandFactory"><see cref="ILicensingCommandFactory"/></param>
    /// <param name="storageProvider"><see cref="IStorageProvider"/></param>
    /// <param name="smtpProvider"><see cref="ISmtpProvider"/></param>
    /// <param name="emailNotificationsProvider"><see cref="IEmailNotificationsProvider"/></param>
    /// <param name="storageIdentityQueryFactory"><see cref="IStorageIdentityQueryFactory"/></param>
    public ImportSettingsPipeline(
        IMediator mediator,
        IImportConfigUpgrader importConfigUpgrader,
        ILicensingCommandFactory licensingCommandFactory,
        IStorageProvider storageProvider,
        ISmtpProvider smtpProvider,
        IEmailNotificationsProvider emailNotificationsProvider,
        IStorageIdentityQueryFactory storageIdentityQueryFactory)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _importConfigUpgrader = importConfigUpgrader ?? throw new ArgumentNullException(nameof(importConfigUpgrader));
        _licensingCommandFactory = licensingCommandFactory ?? throw new ArgumentNullException(nameof(licensingCommandFactory));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
        _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        _storageIdentityQueryFactory = storageIdentityQueryFactory ?? throw new ArgumentNullException(nameof(storageIdentityQueryFactory));
    }

    /// <inheritdoc cref="IRequestHandler{TRequest, TResponse}.Handle" />
    public async Task<ImportSettingsCommandResponse> Handle(
        ImportSettingsCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ImportExportSettings importedConfig;
        try
        {
            // The upgrade must run first so that the text matches ImportExportSettings when
            // deserialized. Only the upgrade exception and the two Json.NET exception types are
            // caught, and any other exception propagates.
            var importConfigUpgraded = _importConfigUpgrader.UpgradeImportConfig(request.JsonConfiguration);
            importedConfig = JsonConvert.DeserializeObject<ImportExportSettings>(importConfigUpgraded);
        }
        catch (ImportConfigUpgradeException e)
        {
            // The upgrade failure gets its own result type so the caller can tell an unupgradable
            // file from malformed JSON.
            ServiceLogger.LogException(LoggerName.ApiGateway, "Failed to upgrade import config", e, LogLevel.Error);
            return new ImportSettingsCommandResponse
            {
                Result = ImportSettingsCommandResponse.ResultType.FailedToUpgradeConfigFile,
                ResponseKey = "REST_API_MSG_IMPORT_SETTINGS_FAILED_FAILED_TO_UPGRADE_CONFIG_FILE",
                ResponseMessage = "Failed to import settings. Your config file is either corrupted or it represents an old version which could not be upgraded.",
            };
        }
        catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
        {
            // Both Json.NET failure kinds map to the same FailedToDeserializeConfigFile response.
            ServiceLogger.LogException(LoggerName.ApiGateway, "Failed to deserialize config file", e, LogLevel.Error);
            return new ImportSettingsCommandResponse
            {
                Result = ImportSettingsCommandResponse.ResultType.FailedToDeserializeConfigFile,
                ResponseKey = "REST_API_MSG_IMPORT_SETTINGS_FAILED_FAILED_TO_DESERIALIZE_CONFIG_FILE",
                ResponseMessage = "Failed to import settings. The config file is invalid.",
            };
        }

        // Json.NET returns null rather than throwing for input such as the JSON literal null, so
        // this case is mapped to the same invalid-file response.
        if (importedConfig is null)
        {
            return new ImportSettingsCommandResponse
            {
                Result = ImportSettingsCommandResponse.ResultType.FailedToDeserializeConfigFile,
                ResponseKey = "REST_API_MSG_IMPORT_SETTINGS_FAILED_FAILED_TO_DESERIALIZE_CONFIG_FILE",
                ResponseMessage = "Failed to import settings. The config file is invalid.",
            };
        }

        // Stays null when the export has no activation key, and the success response then carries
        // null.
        ActivationDto activationDto = null;
        if (!string.IsNullOrEmpty(importedConfig.ActivationKey))
        {
            activationDto = await _licensingCommandFactory.OnlineActivationCommand(new OnlineActivationParameters
            {
                Key = importedConfig.ActivationKey,
            }).Execute(cancellationToken).ConfigureAwait(false);
            // Only FailedToActivate aborts the import. Any other activation result lets the import
            // continue, and nothing has been written yet at this point.
            if (activationDto.Result == ActivationDto.ResultType.FailedToActivate)
            {
                return new ImportSettingsCommandResponse
                {
                    Result = ImportSettingsCommandResponse.ResultType.FailedToActivateLicense,
                    ActivationDto = activationDto,
                    ResponseKey = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                    ResponseMessage = "REST_API_MSG_LICENSE_ACTIVATION_FAILED",
                };
            }
        }

        // From this call on, no step returns early. Every later section is attempted regardless of
        // how the earlier ones went.
        var importMdCoreServersResponse = await _mediator.Send<ImportMdCoreServersCommandResponse>(
            new ImportMdCoreServersCommandRequest
            {
                MetaDefenderCoreServers = importedConfig.MetaDefenderCores,
            }, cancellationToken)
            .ConfigureAwait(false);

        // An error here is only logged. Pools and storages are still imported, and the final
        // result is still Success.
        if (importMdCoreServersResponse.Result == RestResponse.ResultType.Error)
        {
            ServiceLogger.LogError(LoggerName.ApiGateway, "Failed to import MetaDefender Core instances.");
        }

        var importCorePoolsResponse = await _mediator.Send<ImportCorePoolsCommandResponse>(
            new ImportCorePoolsCommandRequest
            {
                CorePools = importedConfig.CorePools,
            }, cancellationToken)
                .ConfigureAwait(false);

        // Materialized once because the list is scanned again for every imported storage.
        var importedEmptyCorePoolsIds = importCorePoolsResponse.EmptyCorePoolsIds.ToList();

        // Must run after the core pool import, because it relies on the empty pool IDs that step
        // returns.
        await AddNewStoragesFromImportedSettings(request, importedConfig, importedEmptyCorePoolsIds, cancellationToken).ConfigureAwait(false);

        // When the export has no SMTP section, the stored SMTP config is left untouched.
        if (importedConfig.Smtp != null)
        {
            await UpdateSmtpConfigWithImportedSettings(importedConfig, cancellationToken).ConfigureAwait(false);
        }

        // As with SMTP, a missing section leaves the stored email notification config as it is.
        if (importedConfig.EmailNotificationsConfig != null)
        {
            await UpdateEmailNotificationsConfigWithImportedSettings(importedConfig, cancellationToken).ConfigureAwait(false);
        }

        // IsLicenseImported only reflects that a key was present. A failed activation would
        // already have returned above, so reaching here means activation did not report
        // FailedToActivate.
        return new ImportSettingsCommandResponse
        {
            Result = ImportSettingsCommandResponse.ResultType.Success,
            AreSmtpSettingsImported = importedConfig.Smtp != null,
            IsLicenseImported = !string.IsNullOrEmpty(importedConfig.ActivationKey),
            ActivationDto = activationDto,
        };
    }

    private async Task AddNewStoragesFromImportedSettings(
        ImportSettingsCommandRequest importSettingsCommandRequest,
        ImportExportSettings importExportSettings,
        IReadOnlyCollection<string> emptyCorePoolsIds,
        CancellationToken cancellationToken)
    {
        // Checked again before the storage loop, which may issue many database calls.
        cancellationToken.ThrowIfCancellationRequested();

        // If any one of the eight storage lists is null, no storages are imported at all. For
        // example, an export with SmbStorages missing imports zero Box or S3 storages even when
        // those lists are filled.
        if (importExportSettings.BoxStorages is null
            || importExportSettings.AmazonS3Storages is null
            || importExportSettings.S3CompatibleStorages is null
            || importExportSettings.OneDriveStorages is null
            || importExportSettings.AzureBlobStorages is null
            || importExportSettings.AzureFilesStorages is null
            || importExportSettings.DellIsilonStorages is null
            || importExportSettings.SmbStorages is null)
        {
            return;
        }

        // Concat is lazy, so each conversion runs only when the loop below enumerates that part of
        // the sequence.
        var allImportedStorages = new List<Storage>()
            .Concat(StorageImportRequestToStorages.CreateBoxStorages(importExportSettings.BoxStorages))
            .Concat(StorageImportRequestToStorages.CreateAmazonS3Storages(importExportSettings.AmazonS3Storages))
            .Concat(StorageImportRequestToStorages.CreateS3CompatibleStorages(importExportSettings.S3CompatibleStorages))
            .Concat(StorageImportRequestToStorages.CreateOneDriveStorages(importExportSettings.OneDriveStorages))
            .Concat(StorageImportRequestToStorages.CreateAzureBlobStorages(importExportSettings.AzureBlobStorages))
            .Concat(StorageImportRequestToStorages.CreateAzureFilesStorages(importExportSettings.AzureFilesStorages))
            .Concat(StorageImportRequestToStorages.CreateDellIsilonStorages(importExportSettings.DellIsilonStorages))
            .Concat(StorageImportRequestToStorages.CreateSmbCompatibleStorages(importExportSettings.SmbStorages));

        foreach (var importedStorage in allImportedStorages)
        {
            // string.Equals is ordinal here. For example, if pool "p1" came back empty, a storage
            // whose ScanConfig.CorePoolId is "p1" is logged and skipped.
            if (emptyCorePoolsIds.Any(e => string.Equals(e, importedStorage.ScanConfig.CorePoolId)))
            {
                ServiceLogger.Log(LoggerName.ApiGateway, $"Storage {importedStorage.GetLogInfo()} was not imported because the MetaDefender Core pool associates with it is empty.", LogLevel.Debug);
                continue;
            }

            // A storage whose ID already exists is skipped silently and publishes no
            // notifications, so importing the same file again does not duplicate it.
            if (await IsStorageAlreadyInDatabase(importedStorage, cancellationToken).ConfigureAwait(false))
            {
                continue;
            }

            // A different ID that still clashes with an existing storage is kept but renamed. For
            // example, "Share" becomes "Share_" followed by a new GUID.
            if (await _storageIdentityQueryFactory.Create(importedStorage).CheckStorageAlreadyExists(cancellationToken).ConfigureAwait(false))
            {
                importedStorage.Name = $"{importedStorage.Name}_{Guid.NewGuid()}";
            }

            // Every imported schedule is reassigned to the user who triggered the import,
            // replacing whatever owner the export recorded.
            if (importedStorage.ScanConfig?.ScanSchedules?.Any() == true)
            {
                foreach (var scanSchedule in importedStorage.ScanConfig.ScanSchedules)
                {
                    scanSchedule.OwnerId = importSettingsCommandRequest.RequestUserId;
                }
            }

            var persistStorageCommandRequest = new PersistStorageCommandRequest
            {
                Storage = importedStorage,
            };

            var persistStorageResponse = await _mediator.Send<PersistStorageCommandResponse>(persistStorageCommandRequest, cancellationToken).ConfigureAwait(false);
            // A failed persist is only logged, and the loop still publishes both notifications for
            // this storage.
            if (persistStorageResponse.Result != PersistStorageCommandResponse.ResultType.Success)
            {
                ServiceLogger.LogError(LoggerName.ApiGateway, $"Storage {importedStorage.Name} was not imported.");
            }

            // Both notifications are published for every storage that reaches this point, whether
            // or not the persist succeeded.
            await _mediator.Publish(new RefreshStorageLicenseNotification { StorageType = importedStorage.StorageType }, cancellationToken).ConfigureAwait(false);
            await _mediator.Publish(new NewStorageAddedNotification { StorageId = importedStorage.Id }, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task UpdateSmtpConfigWithImportedSettings(ImportExportSettings importExportSettings, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // At the moment, we only support one smtp config
        var smtp = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        // Reusing the existing record's ID makes the upsert target the single stored SMTP config.
        // When none exists, the ID is set to null.
        importExportSettings.Smtp.Id = smtp?.Id;
        await _smtpProvider.Upsert(importExportSettings.Smtp, cancellationToken).ConfigureAwait(false);
    }

    private async Task UpdateEmailNotificationsConfigWithImportedSettings(ImportExportSettings importExportSettings, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // At the moment, we only support one email notification config
        var emailNotificationsConfig = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        // When no config exists, a fresh ObjectId string is generated, so Update always receives a
        // non-null ID.
        importExportSettings.EmailNotificationsConfig.Id = emailNotificationsConfig?.Id ?? MongoDB.Bson.ObjectId.GenerateNewId().ToString();
        await _emailNotificationsProvider.Update(importExportSettings.EmailNotificationsConfig, cancellationToken).ConfigureAwait(false);
    }

    private async Task<bool> IsStorageAlreadyInDatabase(Storage importedStorage, CancellationToken cancellationToken)
    {
        // Matches on the imported ID only. Clashes by name or identity are handled separately by
        // the storage identity query.
        var existingStorage = await _storageProvider.GetById(importedStorage.Id, cancellationToken).ConfigureAwait(false);
        return existingStorage is not null;
    }
}
