/*
 * Describes a storage location in its Legacy212 form: an abstract base with one concrete class per
 * vendor, where each constructor fixes the StorageType that CreateUpgradedStorage later switches
 * on. Source and StorageCredentials already use the Legacy213 types, so the upgrade passes them
 * through unchanged; this is why the V212 name map includes the 213 source and credential entries.
 */
using Newtonsoft.Json;
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [JsonConverter(typeof(WithTypeJsonConverter<StorageLegacy212>))]
    [DataContract]
    public abstract class StorageLegacy212
    {
        /// <summary>
        /// Every storage starts with a complete ScanConfigLegacy212 so the upgrade's scan-config
        /// copy always has objects to read.
        /// </summary>
        protected StorageLegacy212() => ScanConfig = new ScanConfigLegacy212();

        [DataMember] public string Id { get; set; }

        [DataMember] public string Name { get; set; }

        [DataMember] public StorageType StorageType { get; set; }

        [DataMember] public StorageSourceLegacy213 Source { get; set; }

        [DataMember] public StorageCredentialsLegacy213 StorageCredentials { get; set; }

        [DataMember] public ScanConfigLegacy212 ScanConfig { get; set; }
    }

    /// <summary>
    /// Deserialization picks one of these classes by the type name each storage carries after the
    /// first rewrite; the StorageType set in its constructor decides which 213 class the upgrade
    /// builds.
    /// </summary>
    [DataContract]
    internal sealed class AmazonS3StorageLegacy212 : StorageLegacy212
    {
        public AmazonS3StorageLegacy212() => StorageType = new AmazonS3StorageType();
    }

    [DataContract]
    internal sealed class S3CompatibleStorageLegacy212 : StorageLegacy212
    {
        public S3CompatibleStorageLegacy212() => StorageType = new S3CompatibleStorageType();
    }

    [DataContract]
    internal sealed class BoxStorageLegacy212 : StorageLegacy212
    {
        public BoxStorageLegacy212() => StorageType = new BoxStorageType();
    }

    [DataContract]
    internal sealed class OneDriveStorageLegacy212 : StorageLegacy212
    {
        public OneDriveStorageLegacy212() => StorageType = new OneDriveStorageType();
    }

    [DataContract]
    internal sealed class SmbCompatibleStorageLegacy212 : StorageLegacy212
    {
        public SmbCompatibleStorageLegacy212() => StorageType = new SmbCompatibleStorageType();
    }

    [DataContract]
    internal sealed class DellIsilonStorageLegacy212 : StorageLegacy212
    {
        public DellIsilonStorageLegacy212() => StorageType = new DellIsilonStorageType();
    }

    [DataContract]
    internal sealed class AzureFilesStorageLegacy212 : StorageLegacy212
    {
        public AzureFilesStorageLegacy212() => StorageType = new AzureFilesStorageType();
    }

    [DataContract]
    internal sealed class AzureBlobStorageLegacy212 : StorageLegacy212
    {
        public AzureBlobStorageLegacy212() => StorageType = new AzureBlobStorageType();
    }
}
