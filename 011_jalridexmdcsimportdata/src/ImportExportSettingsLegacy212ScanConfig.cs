/*
 * Models the scan configuration of a Legacy212 storage as nested DataContract classes that mirror
 * the old JSON. Constructors create every nested object and an empty schedule list, so a
 * deserialized storage whose JSON omits a section still exposes non-null members, and
 * CreateStorageWithType walks these chains without null checks. The three remediation configs
 * share RemediationConfigLegacy212, which supplies IsEnabled and a pre-created
 * MoveRemediationStorageConfig; only the blocked variant adds a handling type.
 */
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class ScanConfigLegacy212
    {
        /// <summary>
        /// These defaults matter: the upgrade reads NewFilesScanConfig and PostActionsScanConfig
        /// members directly, and it hands ScanSchedules to the 213 config as this same list
        /// instance.
        /// </summary>
        public ScanConfigLegacy212()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy212();

            PostActionsScanConfig = new PostActionsScanConfigLegacy212();

            ScanSchedules = new List<ScanSchedule>();
        }

        [DataMember] public NewFilesScanConfigLegacy212 NewFilesScanConfig { get; set; }

        [DataMember] public PostActionsScanConfigLegacy212 PostActionsScanConfig { get; set; }

        [DataMember] public string MetaDefenderCoreId { get; set; }

        [DataMember] public IList<ScanSchedule> ScanSchedules { get; set; }
    }

    [DataContract]
    public sealed class NewFilesScanConfigLegacy212
    {
        [DataMember] public bool IsEnabled { get; set; }

        [DataMember] public DateTime StartDate { get; set; }
    }

    [DataContract]
    public sealed class PostActionsScanConfigLegacy212
    {
        public PostActionsScanConfigLegacy212()
        {
            DeepCdrConfig = new DeepCdrConfig();

            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy212();
        }

        /// <summary>
        /// The upgrade reads this only for storages whose 213 type uses the Smb protocol, where it
        /// becomes the flag on the tagging config and on every default tag.
        /// </summary>
        [DataMember] public bool IsTaggingPostActionEnabled { get; set; }

        [DataMember] public DeepCdrConfig DeepCdrConfig { get; set; }

        [DataMember] public MoveDeleteRemediationConfigLegacy212 MoveDeleteRemediationConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy212
    {
        /// <summary>
        /// Creates all four sections up front; because their setters are init-only, they can be
        /// replaced only during construction or deserialization.
        /// </summary>
        internal MoveDeleteRemediationConfigLegacy212()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy212();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy212();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy212();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy212();
        }

        [DataMember] public BlockedFileRemediationConfigLegacy212 BlockedFileRemediationConfig { get; init; }
        [DataMember] public SanitizedFileRemediationConfigLegacy212 SanitizedFileRemediationConfig { get; init; }
        [DataMember] public AllowedFileRemediationConfigLegacy212 AllowedFileRemediationConfig { get; init; }

        [DataMember] public ConfigurableBlockingStrategyLegacy212 ConfigurableBlockingStrategy { get; init; }

        /// <summary>
        /// Copied unchanged into the 213 remediation config, next to the separate
        /// ConfigurableBlockingStrategy flags.
        /// </summary>
        [DataMember] public FileBlockingStrategy BlockingStrategy { get; set; }
    }

    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy212 : RemediationConfigLegacy212
    {
        internal AllowedFileRemediationConfigLegacy212()
        {
        }
    }

    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy212 : RemediationConfigLegacy212
    {
        internal SanitizedFileRemediationConfigLegacy212()
        {
        }
    }

    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy212 : RemediationConfigLegacy212
    {
        internal BlockedFileRemediationConfigLegacy212()
        {
        }

        /// <summary>
        /// The upgrade turns this into MoveDeleteRemediationHandlingType by a numeric cast, so
        /// values map by number and not by name.
        /// </summary>
        [DataMember]
        public MoveDeleteRemediationHandlingTypeLegacy212 BlockedFileHandlingType { get; set; }
    }

    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy212
    {
        internal ConfigurableBlockingStrategyLegacy212()
        {
        }

        [DataMember] public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
        [DataMember] public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }

    [DataContract]
    public abstract class RemediationConfigLegacy212
    {
        /// <summary>
        /// Each derived remediation config gets its own MoveRemediationStorageConfig instance, so
        /// the allowed, sanitized and blocked configs never share one.
        /// </summary>
        internal RemediationConfigLegacy212() => MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy212();

        [DataMember] public bool IsEnabled { get; set; }

        [DataMember] public MoveRemediationStorageConfigLegacy212 MoveRemediationStorageConfig { get; set; }
    }

    /// <summary>
    /// The upgrade copies StorageId and UserId into MoveRemediationStorageConfigLegacy213 and sets
    /// LocationId there to null.
    /// </summary>
    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy212
    {
        internal MoveRemediationStorageConfigLegacy212()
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
