/*
 * Describes the 2.1.1 import configuration that the 2.1.2 upgrade deserializes into. Storages are
 * polymorphic: the abstract StorageLegacy211 carries WithTypeJsonConverter, and each concrete
 * subclass fixes its StorageType in its constructor, which is the value the upgrade switches on.
 * Constructors pre-create the nested scan, post-action and remediation configs, so a newly
 * constructed object never has those left null. Top-level JSON properties without a matching
 * member are collected in ExtraProperties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Root of a 2.1.1 config. Only Storages, ExtraProperties and Version are modelled, and the
    /// upgrade reads the first two.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettingsLegacy211
    {
        [DataMember]
        public IEnumerable<StorageLegacy211> Storages { get; set; }
        
        /// <summary>
        /// Collects every JSON property that has no member of its own, such as MetaDefenderCores.
        /// It is internal and has an init accessor, so code outside this assembly cannot reach it;
        /// the upgrade removes entries from the dictionary itself.
        /// </summary>
        [JsonExtensionData]
        internal IDictionary<string, JToken> ExtraProperties { get; init; }
        
        /// <summary>
        /// Not read by the upgrade, which stamps its own version on the result.
        /// </summary>
        [DataMember]
        public System.Version Version { get; set; }
        
    }
    
    /// <summary>
    /// Abstract, so JSON cannot be materialized as this class directly; WithTypeJsonConverter is
    /// attached to handle it.
    /// </summary>
    [JsonConverter(typeof(WithTypeJsonConverter<StorageLegacy211>))]
    [DataContract]
    public abstract class StorageLegacy211
    {
        /// <summary>
        /// Gives every storage a default scan config, which the upgrade dereferences without null
        /// checks.
        /// </summary>
        protected StorageLegacy211()
        {
            ScanConfig = new ScanConfigLegacy211();
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Set by each subclass constructor; its VendorType selects the 2.1.2 class during the
        /// upgrade.
        /// </summary>
        [DataMember]
        public StorageType StorageType { get; set; }
        /// <summary>
        /// This property and StorageCredentials have the same Legacy213 types as in the upgraded
        /// storage, so they are passed across unchanged.
        /// </summary>
        [DataMember]
        public StorageSourceLegacy213 Source { get; set; }
        [DataMember]
        public StorageCredentialsLegacy213 StorageCredentials { get; set; }
        [DataMember]
        public ScanConfigLegacy211 ScanConfig { get; set; }
    }

    /// <summary>
    /// One sealed subclass per vendor. Each constructor chains to the base for the default scan
    /// config, then records its vendor's storage type.
    /// </summary>
    [DataContract]
    sealed internal class AmazonS3StorageLegacy211 : StorageLegacy211
    {
        public AmazonS3StorageLegacy211() : base()
        {
            StorageType = new AmazonS3StorageType();
        }
    }

    [DataContract]
    sealed internal class S3CompatibleStorageLegacy211 : StorageLegacy211
    {
        public S3CompatibleStorageLegacy211() : base()
        {
            StorageType = new S3CompatibleStorageType();
        }
    }

    [DataContract]
    sealed internal class BoxStorageLegacy211 : StorageLegacy211
    {
        public BoxStorageLegacy211() : base()
        {
            StorageType = new BoxStorageType();
        }
    }

    [DataContract]
    sealed internal class OneDriveStorageLegacy211 : StorageLegacy211
    {
        public OneDriveStorageLegacy211() : base()
        {
            StorageType = new OneDriveStorageType();
        }
    }

    [DataContract]
    sealed internal class SmbCompatibleStorageLegacy211 : StorageLegacy211
    {
        public SmbCompatibleStorageLegacy211() : base()
        {
            StorageType = new SmbCompatibleStorageType();
        }
    }

    [DataContract]
    sealed internal class DellIsilonStorageLegacy211 : StorageLegacy211
    {
        public DellIsilonStorageLegacy211() : base()
        {
            StorageType = new DellIsilonStorageType();
        }
    }

    [DataContract]
    sealed internal class AzureFilesStorageLegacy211 : StorageLegacy211
    {
        public AzureFilesStorageLegacy211() : base()
        {
            StorageType = new AzureFilesStorageType();
        }
    }

    [DataContract]
    sealed internal class AzureBlobStorageLegacy211 : StorageLegacy211
    {
        public AzureBlobStorageLegacy211() : base()
        {
            StorageType = new AzureBlobStorageType();
        }
    }

    [DataContract]
    public sealed class ScanConfigLegacy211
    {
        /// <summary>
        /// Defaults the schedules and nested configs, so the upgrade can read them even when the
        /// JSON omits those sections.
        /// </summary>
        public ScanConfigLegacy211()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy211();
            PostActionsScanConfig = new PostActionsScanConfigLegacy211();
            ScanSchedules = new List<ScanSchedule>();
        }

        [DataMember]
        public NewFilesScanConfigLegacy211 NewFilesScanConfig { get; set; }
        [DataMember]
        public PostActionsScanConfigLegacy211 PostActionsScanConfig { get; set; }
        /// <summary>
        /// Copied straight into the 2.1.2 scan config.
        /// </summary>
        [DataMember]
        public string MetaDefenderCoreId { get; set; }
        [DataMember]
        public IList<ScanSchedule> ScanSchedules { get; set; }
    }

    [DataContract]
    public sealed class NewFilesScanConfigLegacy211
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public System.DateTime StartDate { get; set; }
    }

    [DataContract]
    public sealed class PostActionsScanConfigLegacy211
    {
        public PostActionsScanConfigLegacy211()
        {
            DeepCdrConfig = new DeepCdrConfig();
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy211();
        }

        [DataMember]
        public bool IsTaggingPostActionEnabled { get; set; }
        [DataMember]
        public DeepCdrConfig DeepCdrConfig { get; set; }
        [DataMember]
        public MoveDeleteRemediationConfigLegacy211 MoveDeleteRemediationConfig { get; set; }
    }
    
    /// <summary>
    /// Flat 2.1.1 remediation settings; the upgrade spreads them across nested 2.1.2 objects.
    /// </summary>
    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy211
    {
        /// <summary>
        /// Creates all three storage configs, so each remediation kind always has one to copy from.
        /// </summary>
        internal MoveDeleteRemediationConfigLegacy211()
        {
            BlockedFileStorageConfig = new MoveRemediationStorageConfig211();
            SanitizedFileStorageConfig = new MoveRemediationStorageConfig211();
            AllowedFileStorageConfig = new MoveRemediationStorageConfig211();
        }
        
        [DataMember]
        public bool IsBlockedFileRemediationPostActionEnabled { get; set; }

        [DataMember]
        public bool IsSanitizedFileRemediationPostActionEnabled { get; set; }

        [DataMember]
        public bool IsAllowedFileRemediationPostActionEnabled { get; set; }
        
        /// <summary>
        /// This flag and the next one end up in ConfigurableBlockingStrategy of the 2.1.2 config.
        /// </summary>
        [DataMember]
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

        [DataMember]
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }

        [DataMember]
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
        
        [DataMember]
        public MoveRemediationStorageConfig211 BlockedFileStorageConfig { get; set; }

        [DataMember]
        public MoveRemediationStorageConfig211 SanitizedFileStorageConfig { get; set; }

        [DataMember]
        public MoveRemediationStorageConfig211 AllowedFileStorageConfig { get; set; }
    }

    /// <summary>
    /// Destination storage for one remediation kind; the upgrade copies its five fields one by one
    /// into MoveRemediationStorageConfigLegacy212.
    /// </summary>
    [DataContract]
    public sealed class MoveRemediationStorageConfig211
    {
        internal MoveRemediationStorageConfig211()
        {
        }
        
        [DataMember]
        public string StorageId { get; set; }
        [DataMember]
        public string UserId { get; set; }
        [DataMember]
        public string OneDriveId { get; set; }
        [DataMember]
        public string OneDriveItemId { get; set; }
        [DataMember]
        public string BoxParentId { get; set; }
    }
}
