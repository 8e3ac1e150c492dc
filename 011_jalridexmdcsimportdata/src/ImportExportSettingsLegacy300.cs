/*
 * Root object of a 300-format import configuration as read by ImportConfigUpgradeToVersion312. It
 * holds one list per storage kind, the core and core-pool lists, email and SMTP settings, the
 * activation key and a version. Because of the DataContract attribute, Newtonsoft.Json maps only
 * the members marked DataMember.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class ImportExportSettingsLegacy300
{
    [DataMember]
    public IEnumerable<BoxStorageImportRequestLegacy300> BoxStorages { get; set; }

    [DataMember]
    public IEnumerable<AmazonS3StorageImportRequestLegacy300> AmazonS3Storages { get; set; }

    [DataMember]
    public IEnumerable<S3CompatibleStorageImportRequestLegacy300> S3CompatibleStorages { get; set; }

    [DataMember]
    public IEnumerable<OneDriveStorageImportRequestLegacy300> OneDriveStorages { get; set; }

    [DataMember]
    public IEnumerable<AzureBlobStorageImportRequestLegacy300> AzureBlobStorages { get; set; }

    [DataMember]
    public IEnumerable<AzureFilesStorageImportRequestLegacy300> AzureFilesStorages { get; set; }

    [DataMember]
    public IEnumerable<DellIsilonStorageImportRequestLegacy300> DellIsilonStorages { get; set; }

    [DataMember]
    public IEnumerable<SmbStorageImportRequestLegacy300> SmbStorages { get; set; }
    
    [DataMember]
    public IEnumerable<AlibabaCloudStorageImportRequestLegacy300> AlibabaCloudStorages { get; set; }
    
    [DataMember]
    public IEnumerable<GoogleCloudStorageImportRequestLegacy300> GoogleCloudStorages { get; set; }

    [DataMember]
    public IEnumerable<MetaDefenderCoreLegacy300> MetaDefenderCores { get; set; }

    [DataMember]
    public IEnumerable<CorePoolLegacy300> CorePools { get; set; }
    
    [DataMember]
    public EmailNotificationsConfigLegacy300 EmailNotificationsConfig { get; set; }

    /// <summary>
    /// With EmitDefaultValue = false, a null key is left out of serialized output instead of being
    /// written as null.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public string ActivationKey { get; set; }

    /// <summary>
    /// Read during deserialization but ignored by the 312 upgrade, which writes its own version.
    /// </summary>
    [DataMember]
    public Version Version { get; set; }
    
    /// <summary>
    /// Omitted from serialized output when null, like ActivationKey.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public SmtpLegacy300 Smtp { get; set; }
}
