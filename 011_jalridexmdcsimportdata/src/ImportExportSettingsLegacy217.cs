/*
 * Root of the older import configuration that ImportConfigUpgradeToVersion222 deserializes: one
 * collection per storage kind, MetaDefender cores, core pools, email and SMTP sections, activation
 * key and version. Being a DataContract, it binds only members marked DataMember to JSON.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class ImportExportSettingsLegacy217
    {
        [DataMember]
        public IEnumerable<BoxStorageImportRequestLegacy217> BoxStorages { get; set; }

        [DataMember]
        public IEnumerable<AmazonS3StorageImportRequestLegacy217> AmazonS3Storages { get; set; }

        [DataMember]
        public IEnumerable<S3CompatibleStorageImportRequestLegacy217> S3CompatibleStorages { get; set; }

        [DataMember]
        public IEnumerable<OneDriveStorageImportRequestLegacy217> OneDriveStorages { get; set; }

        [DataMember]
        public IEnumerable<AzureBlobStorageImportRequestLegacy217> AzureBlobStorages { get; set; }

        [DataMember]
        public IEnumerable<AzureFilesStorageImportRequestLegacy217> AzureFilesStorages { get; set; }

        [DataMember]
        public IEnumerable<DellIsilonStorageImportRequestLegacy217> DellIsilonStorages { get; set; }

        [DataMember]
        public IEnumerable<SmbStorageImportRequestLegacy217> SmbStorages { get; set; }

        [DataMember]
        public IEnumerable<MetaDefenderCoreLegacy217> MetaDefenderCores { get; set; }

        [DataMember]
        public IEnumerable<CorePoolLegacy217> CorePools { get; set; }

        [DataMember]
        public EmailNotificationsConfigLegacy217 EmailNotificationsConfig { get; set; }

        /// <summary>
        /// EmitDefaultValue false only affects writing: Json.NET omits a null ActivationKey when
        /// serializing and reads it normally.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ActivationKey { get; set; }

        /// <summary>
        /// Read from the input, but the upgrade ignores it and writes its own version instead.
        /// </summary>
        [DataMember]
        public System.Version Version { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public SmtpLegacy217 Smtp { get; set; }
    }
}
