/*
 * Root of the 214-shape configuration that the upgrade deserializes: storage lists per provider,
 * core pools and cores, email and SMTP sections, the activation key and a version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// With DataContract, Newtonsoft reads and writes only the members marked DataMember, each
    /// under its property name.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettingsLegacy214
    {
        [DataMember]
        public IEnumerable<BoxStorageImportRequestLegacy214> BoxStorages { get; set; }
        [DataMember]
        public IEnumerable<AmazonS3StorageImportRequestLegacy214> AmazonS3Storages { get; set; }
        [DataMember]
        public IEnumerable<S3CompatibleStorageImportRequestLegacy214> S3CompatibleStorages { get; set; }
        [DataMember]
        public IEnumerable<OneDriveStorageImportRequestLegacy214> OneDriveStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureBlobStorageImportRequestLegacy214> AzureBlobStorages { get; set; }
        [DataMember]
        public IEnumerable<AzureFilesStorageImportRequestLegacy214> AzureFilesStorages { get; set; }
        [DataMember]
        public IEnumerable<DellIsilonStorageImportRequestLegacy214> DellIsilonStorages { get; set; }
        [DataMember]
        public IEnumerable<SmbStorageImportRequestLegacy214> SmbStorages { get; set; }
        [DataMember]
        public IEnumerable<MetaDefenderCoreLegacy214> MetaDefenderCores { get; set; }
        [DataMember]
        public IEnumerable<CorePoolLegacy214> CorePools { get; set; }
        [DataMember]
        public EmailNotificationsConfigLegacy214 EmailNotificationsConfig { get; set; }
        /// <summary>
        /// EmitDefaultValue false only drops a null key when writing; reading accepts the key
        /// whether or not it appears.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ActivationKey { get; set; }
        /// <summary>
        /// Read from the input, but the upgrade ignores it and stamps its own version.
        /// </summary>
        [DataMember]
        public Version Version { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public SmtpLegacy214 Smtp { get; set; }
    }
}
