/*
 * Builds the full settings export. The handler reads every stored storage, core and core pool,
 * adds the SMTP settings, email notification config and license activation key only when the
 * request's parameters ask for them, stamps the build version, and wraps it all in an
 * ImportExportSettings. Storages come from one list that is split by vendor type into ten typed
 * sequences, each mapped through StoragesToStorageImportRequest. The three optional parts come
 * from private helpers that return null when their flag is off, which leaves the matching export
 * fields null. A failed call to the licensing service surfaces as ServiceUnavailableException and
 * aborts the whole export.
 */
using Grpc.Core;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.license.client;
using jalridex.mdcs.models;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal class ExportSettingsQueryHandler : IRequestHandler<ExportSettingsQueryRequest, ExportSettingsQueryResponse>
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly ICorePoolProvider _corePoolProvider;
        private readonly ISmtpProvider _smtpProvider;
        private readonly IEmailNotificationsProvider _emailNotificationsProvider;
        /// <summary>
        /// Used twice per license export: first to validate, then, only on a Valid result, to fetch
        /// the license that holds the activation key.
        /// </summary>
        private readonly ILicenseClient _licenseClient;
        /// <summary>
        /// Supplies the build-version query; its Version string becomes the export's Version field.
        /// </summary>
        private readonly IVersionQueryFactory _versionQueryFactory;

        public ExportSettingsQueryHandler(
            IStorageProvider storageProvider,
            IMetaDefenderCoreProvider metaDefenderCoreProvider,
            ICorePoolProvider corePoolProvider,
            ISmtpProvider smtpProvider,
            IEmailNotificationsProvider emailNotificationsProvider,
            ILicenseClient licenseClient,
            IVersionQueryFactory versionQueryFactory)
        {
            _storageProvider = storageProvider ?? throw new System.ArgumentNullException(nameof(storageProvider));
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new System.ArgumentNullException(nameof(metaDefenderCoreProvider));
            _corePoolProvider = corePoolProvider ?? throw new System.ArgumentNullException(nameof(corePoolProvider));
            _smtpProvider = smtpProvider ?? throw new System.ArgumentNullException(nameof(smtpProvider));
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new System.ArgumentNullException(nameof(emailNotificationsProvider));
            _licenseClient = licenseClient ?? throw new System.ArgumentNullException(nameof(licenseClient));
            _versionQueryFactory = versionQueryFactory ?? throw new System.ArgumentNullException(nameof(versionQueryFactory));
        }

        public async Task<ExportSettingsQueryResponse> Handle(ExportSettingsQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // ToList materialises the storages once, so the ten lazy filters built from it all
            // read the same in-memory list.
            List<Storage> storages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false)).ToList();
            var storagesByType = SplitStoragesListByType(storages);

            // Cores and core pools are always exported in full; unlike SMTP, email notifications
            // and license, no parameter turns them off.
            IEnumerable<MetaDefenderCore> mdCores = await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false);

            IEnumerable<CorePool> metaDefenderCorePools = await _corePoolProvider.GetAll(cancellationToken).ConfigureAwait(false);

            ExportSettingsParameters exportSettingsParameters = request.ExportSettingsParameters;

            // The three optional parts are awaited one after another, and each returns null when
            // its flag in the parameters is false. A licensing RPC failure thrown here stops the
            // handler before anything is built.
            LicenseResponse license = await GetLicense(exportSettingsParameters, cancellationToken).ConfigureAwait(false);
            Smtp smtpSettings = await GetSmtpSettings(exportSettingsParameters, cancellationToken).ConfigureAwait(false);
            EmailNotificationsConfig emailNotificationsConfig = await GetEmailNotificationsConfig(exportSettingsParameters, cancellationToken).ConfigureAwait(false);

            BuildVersionDto buildVersion = await _versionQueryFactory.GetBuildVersionDtoQuery().Execute(cancellationToken).ConfigureAwait(false);

            // The typed storage sequences are still unevaluated here, and their filtering and
            // casting run only when they are enumerated. ActivationKey uses ?. because GetLicense
            // returns null when the flag is off or the license is not valid, which gives a null
            // key in the export.
            var exportedSettings = new ImportExportSettings
            {
                BoxStorages = StoragesToStorageImportRequest.CreateBoxStorages(storagesByType.boxStorages),
                AmazonS3Storages = StoragesToStorageImportRequest.CreateAmazonS3Storages(storagesByType.amazonS3Storages),
                S3CompatibleStorages = StoragesToStorageImportRequest.CreateS3CompatibleStorages(storagesByType.s3CompatibleStorages),
                OneDriveStorages = StoragesToStorageImportRequest.CreateOneDriveStorages(storagesByType.oneDriveStorages),
                AzureBlobStorages = StoragesToStorageImportRequest.CreateAzureBlobStorages(storagesByType.azureBlobStorages),
                AzureFilesStorages = StoragesToStorageImportRequest.CreateAzureFilesStorages(storagesByType.azureFilesStorages),
                DellIsilonStorages = StoragesToStorageImportRequest.CreateDellIsilonStorages(storagesByType.dellIsilonStorages),
                SmbStorages = StoragesToStorageImportRequest.CreateSmbStorages(storagesByType.smbStorages),
                AlibabaCloudStorages = StoragesToStorageImportRequest.CreateAlibabaCloudStorages(storagesByType.alibabaCloudStorages),
                GoogleCloudStorages = StoragesToStorageImportRequest.CreateGoogleCloudStorages(storagesByType.googleCloudStorages),
                CorePools = metaDefenderCorePools,
                MetaDefenderCores = mdCores,
                Smtp = smtpSettings,
                ActivationKey = license?.ActivationKey,
                EmailNotificationsConfig = emailNotificationsConfig,
                Version = buildVersion.Version
            };

            return new ExportSettingsQueryResponse
            {
                ImportExportSettings = exportedSettings
            };
        }

        /// <summary>
        /// Returns null without reading storage when SMTP export is off; otherwise returns whatever
        /// the provider's GetFirst yields.
        /// </summary>
        private async Task<Smtp> GetSmtpSettings(ExportSettingsParameters exportSettingsParameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!exportSettingsParameters.ShouldExportSmtpSettings) return null;

            return await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the license only when the flag is set and the licensing service reports Valid. A
        /// null response or any other validation result yields null, so an invalid license just
        /// omits the activation key instead of failing the export.
        /// </summary>
        private async Task<LicenseResponse> GetLicense(ExportSettingsParameters exportSettingsParameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!exportSettingsParameters.ShouldExportLicense) return null;

            try
            {
                LicenseValidationResponse validationResponse = await _licenseClient.Validate(cancellationToken).ConfigureAwait(false);

                if (validationResponse == null || validationResponse.ValidationResult != LicenseValidationResponse.Types.ValidationResult.Valid) return null;

                return await _licenseClient.GetLicense(cancellationToken).ConfigureAwait(false);
            }
            catch (RpcException e)
            {
                // Only RpcException is translated. The log keeps the original exception, and the
                // caller gets a ServiceUnavailableException carrying a message key and text.
                Log.Error(e, "Failed to communicate with License Service to validate license ");

                throw new ServiceUnavailableException("REST_API_MSG_LICENSE_VALIDATION_FAILED_LICENSING_SERVICE_NETWORK_ERROR",
                    "Unable to validate license because the network request made to the licensing service returned an error");
            }
        }

        /// <summary>
        /// Same pattern as GetSmtpSettings: null when the email notifications flag is off,
        /// otherwise the provider's first record.
        /// </summary>
        private async Task<EmailNotificationsConfig> GetEmailNotificationsConfig(ExportSettingsParameters exportSettingsParameters, CancellationToken cancellationToken)
        {
            if (!exportSettingsParameters.ShouldExportEmailNotificationsSettings) return null;

            return await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Partitions one storage list into ten typed sequences by StorageType.VendorType. Each
        /// storage lands in at most one sequence, and one whose vendor type matches none of the ten
        /// is left out of the export. The sequences are deferred LINQ queries, so nothing is
        /// filtered or cast until they are enumerated, and each enumeration rescans the whole list.
        /// </summary>
        private static (IEnumerable<BoxStorage> boxStorages,
            IEnumerable<AmazonS3Storage> amazonS3Storages,
            IEnumerable<S3CompatibleStorage> s3CompatibleStorages,
            IEnumerable<OneDriveStorage> oneDriveStorages,
            IEnumerable<AzureBlobStorage> azureBlobStorages,
            IEnumerable<AzureFilesStorage> azureFilesStorages,
            IEnumerable<DellIsilonStorage> dellIsilonStorages,
            IEnumerable<SmbStorage> smbStorages,
            IEnumerable<AlibabaCloudStorage> alibabaCloudStorages,
            IEnumerable<GoogleCloudStorage> googleCloudStorages) SplitStoragesListByType(
            IReadOnlyCollection<Storage> storages)
        {
            // Where filters by vendor type, then Cast converts each match to the subclass. If a
            // matching entry is not actually of the target class, Cast throws InvalidCastException
            // at enumeration time.
            IEnumerable<BoxStorage> boxStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.Box).Cast<BoxStorage>();
            IEnumerable<AmazonS3Storage> amazonS3Storages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AmazonS3).Cast<AmazonS3Storage>();
            IEnumerable<S3CompatibleStorage> s3CompatibleStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.S3Compatible).Cast<S3CompatibleStorage>();
            IEnumerable<OneDriveStorage> oneDriveStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.OneDrive).Cast<OneDriveStorage>();
            IEnumerable<AzureBlobStorage> azureBlobStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AzureBlob).Cast<AzureBlobStorage>();
            IEnumerable<AzureFilesStorage> azureFilesStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AzureFiles).Cast<AzureFilesStorage>();
            IEnumerable<DellIsilonStorage> dellIsilonStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.DellIsilon).Cast<DellIsilonStorage>();
            IEnumerable<SmbStorage> smbStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.SmbCompatible).Cast<SmbStorage>();
            IEnumerable<AlibabaCloudStorage> alibabaCloudStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AlibabaCloud).Cast<AlibabaCloudStorage>();
            IEnumerable<GoogleCloudStorage> googleCloudStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.GoogleCloud).Cast<GoogleCloudStorage>();

            return (boxStorages,
                amazonS3Storages,
                s3CompatibleStorages,
                oneDriveStorages,
                azureBlobStorages,
                azureFilesStorages,
                dellIsilonStorages,
                smbStorages,
                alibabaCloudStorages,
                googleCloudStorages);
        }
    }
}
