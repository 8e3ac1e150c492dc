/*
 * Gathers the application's configuration into one ImportExportSettings object. Storages are
 * fetched once, split by type and converted type by type into import requests. Cores, core pools
 * and the build version are always included. SMTP settings, email notification settings and the
 * license activation key are fetched only when the matching ExportSettingsParameters flag is set,
 * and are null otherwise. Calls run one after another in a fixed order, and a failure talking to
 * the license service aborts the whole export with ServiceUnavailableException.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.license.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ExportSettingsQuery : IExportSettingsQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly ISmtpProvider _smtpProvider;
    private readonly IEmailNotificationsProvider _emailNotificationsProvider;
    private readonly ILicenseClient _licenseClient;
    private readonly IGetBuildVersionDtoQuery _getBuildVersionDtoQuery;
    private readonly ExportSettingsParameters _exportSettingsParameters;

    /// <summary>
    /// Every dependency and the parameters object are mandatory; each null throws
    /// ArgumentNullException naming it.
    /// </summary>
    public ExportSettingsQuery(IStorageProvider storageProvider, IMetaDefenderCoreProvider metaDefenderCoreProvider,
        ICorePoolProvider corePoolProvider, ISmtpProvider smtpProvider,
        IEmailNotificationsProvider emailNotificationsProvider, ILicenseClient licenseClient,
        IGetBuildVersionDtoQuery getBuildVersionDtoQuery,
        ExportSettingsParameters exportSettingsParameters)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
        _emailNotificationsProvider =
            emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _getBuildVersionDtoQuery = getBuildVersionDtoQuery ?? throw new ArgumentNullException(nameof(getBuildVersionDtoQuery));
        _exportSettingsParameters = exportSettingsParameters ??
                                    throw new ArgumentNullException(nameof(exportSettingsParameters));
    }

    public async Task<ImportExportSettings> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The storage list is materialised with ToList before splitting, so the split works on a
        // concrete list built from a single enumeration.
        var storages = await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false);
        var storagesByType = _storageProvider.SplitStoragesListByType(storages.ToList());
        var mdCores = await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false);
        var metaDefenderCorePools = await _corePoolProvider.GetAll(cancellationToken).ConfigureAwait(false);
        // Optional sections come back as null when disabled, and the initializer below assigns
        // those nulls directly. license?.ActivationKey turns a missing license into a null key.
        var license = await GetLicense(cancellationToken).ConfigureAwait(false);
        var smtpSettings = await GetSmtpSettings(cancellationToken).ConfigureAwait(false);
        var emailNotificationsConfig = await GetEmailNotificationsConfig(cancellationToken).ConfigureAwait(false);
        // Only the Version field of the build version DTO is used in the export.
        var versionDto = await _getBuildVersionDtoQuery.Execute(cancellationToken).ConfigureAwait(false);

        return new ImportExportSettings
        {
            BoxStorages = StoragesToStorageImportRequest.CreateBoxStorages(storagesByType.boxStorages),
            AmazonS3Storages = StoragesToStorageImportRequest.CreateAmazonS3Storages(storagesByType.amazonS3Storages),
            S3CompatibleStorages =
                StoragesToStorageImportRequest.CreateS3CompatibleStorages(storagesByType.s3CompatibleStorages),
            OneDriveStorages = StoragesToStorageImportRequest.CreateOneDriveStorages(storagesByType.oneDriveStorages),
            AzureBlobStorages =
                StoragesToStorageImportRequest.CreateAzureBlobStorages(storagesByType.azureBlobStorages),
            AzureFilesStorages =
                StoragesToStorageImportRequest.CreateAzureFilesStorages(storagesByType.azureFilesStorages),
            DellIsilonStorages =
                StoragesToStorageImportRequest.CreateDellIsilonStorages(storagesByType.dellIsilonStorages),
            SmbStorages = StoragesToStorageImportRequest.CreateSmbStorages(storagesByType.smbStorages),
            CorePools = metaDefenderCorePools,
            MetaDefenderCores = mdCores,
            Smtp = smtpSettings,
            ActivationKey = license?.ActivationKey,
            EmailNotificationsConfig = emailNotificationsConfig,
            Version = versionDto.Version
        };
    }

    /// <summary>
    /// Returns the first stored SMTP record when the SMTP flag is set. Otherwise it returns null
    /// without calling the provider.
    /// </summary>
    private async Task<Smtp> GetSmtpSettings(CancellationToken cancellationToken)
    {
        if (!_exportSettingsParameters.ShouldExportSmtpSettings)
        {
            return null;
        }

        var smtpSettings = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        return smtpSettings;
    }

    /// <summary>
    /// Yields the current license only when exporting it is enabled and the license service
    /// validates it as Valid. A null validation response or any other result gives null, so an
    /// invalid license exports no activation key.
    /// </summary>
    private async Task<LicenseResponse> GetLicense(CancellationToken cancellationToken)
    {
        if (!_exportSettingsParameters.ShouldExportLicense)
        {
            return null;
        }

        try
        {
            var validationResponse = await _licenseClient.Validate(cancellationToken).ConfigureAwait(false);
            if (validationResponse?.ValidationResult != LicenseValidationResponse.Types.ValidationResult.Valid)
            {
                return null;
            }

            var license = await _licenseClient.GetLicense(cancellationToken).ConfigureAwait(false);
            return license;
        }
        catch (Grpc.Core.RpcException recurrencePatternException)
        {
            ServiceLogger.LogException(LoggerName.RestApi,
                "Failed to communicate with License Service to validate license ",
                recurrencePatternException, LogLevel.WARN);
            throw new ServiceUnavailableException(
                "REST_API_MSG_LICENSE_VALIDATION_FAILED_LICENSING_SERVICE_NETWORK_ERROR",
                "Unable to validate license because the network request made to the licensing service returned an error");
        }
    }

    /// <summary>
    /// Uses the same pattern as the SMTP lookup: with the flag off it returns null, otherwise the
    /// first stored email notification configuration.
    /// </summary>
    private async Task<EmailNotificationsConfig> GetEmailNotificationsConfig(CancellationToken cancellationToken)
    {
        if (!_exportSettingsParameters.ShouldExportEmailNotificationsSettings)
        {
            return null;
        }

        var emailNotificationsConfig = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        return emailNotificationsConfig;
    }
}
