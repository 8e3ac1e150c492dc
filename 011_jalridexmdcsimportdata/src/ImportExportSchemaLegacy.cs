/*
 * Describes, as data-contract classes, a settings document for import and export: a root object
 * holds optional collections of storage import requests of several kinds, plus core entries,
 * pools, notification and mail settings, a key and a version. Each storage request shares an id,
 * name and scan configuration from a common base, and each kind adds its own credentials, source
 * and type members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;


namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class ImportExportSettingsLegacy222
    {
        [DataMember] public IEnumerable<BoxStorageImportRequestLegacy222>? BoxStorages { get; set; }
        [DataMember] public IEnumerable<AmazonS3StorageImportRequestLegacy222>? AmazonS3Storages { get; set; }
        [DataMember] public IEnumerable<S3CompatibleStorageImportRequestLegacy222>? S3CompatibleStorages { get; set; }
        [DataMember] public IEnumerable<OneDriveStorageImportRequestLegacy222>? OneDriveStorages { get; set; }
        [DataMember] public IEnumerable<AzureBlobStorageImportRequestLegacy222>? AzureBlobStorages { get; set; }
        [DataMember] public IEnumerable<AzureFilesStorageImportRequestLegacy222>? AzureFilesStorages { get; set; }
        [DataMember] public IEnumerable<DellIsilonStorageImportRequestLegacy222>? DellIsilonStorages { get; set; }
        [DataMember] public IEnumerable<SmbStorageImportRequestLegacy222>? SmbStorages { get; set; }
        [DataMember] public IEnumerable<MetaDefenderCoreLegacy222>? MetaDefenderCores { get; set; }
        [DataMember] public IEnumerable<CorePoolLegacy222>? CorePools { get; set; }
        [DataMember] public EmailNotificationsConfigLegacy222? EmailNotificationsConfig { get; set; }
        /// <summary>
        /// With EmitDefaultValue false, a null key is left out of the serialized output instead of
        /// being written as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public string? ActivationKey { get; set; }
        [DataMember] public Version? Version { get; set; }

        /// <summary>
        /// As with ActivationKey, a null Smtp is omitted from output entirely.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public SmtpLegacy222? Smtp { get; set; }
    }

    [DataContract]
    public class StorageImportRequestLegacy222
    {
        /// <summary>
        /// These members are init-only, so they can be set only in an object initializer or
        /// constructor and not changed afterwards.
        /// </summary>
        [DataMember] public string? Id { get; init; }
        [DataMember] public string? Name { get; init; }
        /// <summary>
        /// Initialized with a new instance, so a request built in code never starts with a null
        /// ScanConfig.
        /// </summary>
        [DataMember] public ScanConfigLegacy222 ScanConfig { get; init; } = new();
    }

    /// <summary>
    /// Has no members; it serves only as a common base type for each kind's credentials.
    /// </summary>
    [DataContract]
    public abstract class StorageCredentialsLegacy222
    {
    }

    [DataContract]
    public abstract class StorageSourceLegacy222
    {
    }

    // ---------------- Azure Blob ----------------
    [DataContract]
    public sealed class AzureBlobStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        [DataMember] public AzureBlobCredentialsLegacy222? AzureBlobCredentials { get; set; }
        [DataMember] public AzureBlobSourceLegacy222? AzureBlobSource { get; set; }
        /// <summary>
        /// Defaults to a newly constructed value rather than null.
        /// </summary>
        [DataMember] public AzureBlobStorageType AzureBlobStorageType { get; set; } = new AzureBlobStorageType();
    }

    [DataContract]
    public sealed class AzureBlobCredentialsLegacy222 : StorageCredentialsLegacy222
    {
        [DataMember] public string? TenantId { get; set; }
        [DataMember] public string? ClientId { get; set; }
        [DataMember] public string? ClientSecret { get; set; }
        [DataMember] public string? StorageAccount { get; set; }
    }

    [DataContract]
    public sealed class AzureBlobSourceLegacy222 : StorageSourceLegacy222
    {
        [DataMember] public string? Container { get; set; }
    }
}
