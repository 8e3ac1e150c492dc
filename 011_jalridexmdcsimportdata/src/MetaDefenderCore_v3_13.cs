/*
 * Defines ImportExportSettingsLegacy313, the root object of another import/export settings
 * document, together with StorageImportRequestLegacy313, the base class for its storage requests.
 * The root holds one sequence per storage kind, plus core entries, core pools, email notification
 * settings, an activation key, a Version and SMTP settings; ActivationKey and Smtp are left out of
 * the output while null. The base request supplies Id, Name and a default ScanConfigLegacy313.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    #region ImportExportVersions
    #region Model

    #region ImportExportSettingsLegacy
    /// <summary>
    /// No constructor or initializers, so each collection is null unless the producer set it.
    /// Callers must check for null before enumerating.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettingsLegacy313
    {
        [DataMember]
        public IEnumerable<BoxStorageImportRequestLegacy313> BoxStorages { get; set; }
        [DataMember]
        public IEnumerable<AmazonS3StorageImportRequestLegacy313> AmazonS3Storages { get; set; }
        [DataMember]
        public IEnumerable<S3CompatibleStorageImportRequestLegacy313> S3CompatibleStorages { get; set; }
        [DataMember]
        public IEnumerable<OneDriveStorageImportRequestLegacy313> OneDriveStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureBlobStorageImportRequestLegacy313> AzureBlobStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureFilesStorageImportRequestLegacy313> AzureFilesStorages { get; set; }
        [DataMember]
        public IEnumerable<DellIsilonStorageImportRequestLegacy313> DellIsilonStorages { get; set; }
        [DataMember]
        public IEnumerable<SmbStorageImportRequestLegacy313> SmbStorages { get; set; }
        [DataMember]
        public IEnumerable<AlibabaCloudStorageImportRequestLegacy313> AlibabaCloudStorages { get; set; }
        [DataMember]
        public IEnumerable<GoogleCloudStorageImportRequestLegacy313> GoogleCloudStorages { get; set; }
        [DataMember]
        public IEnumerable<MetaDefenderCoreLegacy313> MetaDefenderCores { get; set; }
        [DataMember]
        public IEnumerable<CorePoolLegacy313> CorePools { get; set; }
        [DataMember]
        public EmailNotificationsConfigLegacy313 EmailNotificationsConfig { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ActivationKey { get; set; }
        [DataMember]
        public Version Version { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public SmtpLegacy313 Smtp { get; set; }
    }
    #endregion

    #region StorageImportRequestLegacy
    /// <summary>
    /// Unlike StorageImportRequestLegacy312, this base carries no ClientId member, so only Id, Name
    /// and ScanConfig are serialized from here.
    /// </summary>
    [DataContract]
    public class StorageImportRequestLegacy313
    {
        [DataMember]
        public string Id { get; init; }
        [DataMember]
        public string Name { get; init; }
        /// <summary>
        /// The default applies only to instances built in code. The data-contract serializers skip
        /// initializers when reading, so input lacking ScanConfig leaves it null.
        /// </summary>
        [DataMember]
        public ScanConfigLegacy313 ScanConfig { get; init; } = new ScanConfigLegacy313();
    }
    #endregion
    #endregion
    #endregion
}
