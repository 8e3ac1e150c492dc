/*
 * Data-contract models for scan configuration. ScanConfigLegacy223 nests new-file settings, a list
 * of schedules and post-action settings. The post-action settings in turn nest file tagging, Deep
 * CDR and move/delete remediation. Each constructor creates its nested objects, so a tree built
 * with new has no null branches down to the remediation configs. The storage target for a move
 * stays null until it is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Instance of this class defines all the scan configurations.  
    /// </summary>
    [DataContract]
    public sealed class ScanConfigLegacy223
    {
        /// <summary>
        /// Creates the nested configs and an empty schedule list, so callers can read or add to
        /// them straight away without null checks.
        /// </summary>
        public ScanConfigLegacy223()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy223();
            PostActionsScanConfig = new PostActionsScanConfigLegacy223();
            ScanSchedules = new List<ScanSchedule>();
        }

        [DataMember]
        public NewFilesScanConfigLegacy223 NewFilesScanConfig { get; set; }

        [DataMember]
        public IList<ScanSchedule> ScanSchedules { get; set; }

        [DataMember]
        public PostActionsScanConfigLegacy223 PostActionsScanConfig { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        [DataMember]
        public string CorePoolId { get; set; }
    }

    [DataContract]
    public sealed class PostActionsScanConfigLegacy223
    {
        /// <summary>
        /// Fills all three post-action settings with fresh instances, so each scan config owns its
        /// own copies.
        /// </summary>
        public PostActionsScanConfigLegacy223()
        {
            FileTaggingConfig = new FileTaggingConfig();
            DeepCdrConfig = new DeepCdrConfig();
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy223();
        }

        [DataMember]
        public FileTaggingConfig FileTaggingConfig { get; set; }

        [DataMember]
        public DeepCdrConfig DeepCdrConfig { get; set; }

        [DataMember]
        public MoveDeleteRemediationConfigLegacy223 MoveDeleteRemediationConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy223
    {
        /// <summary>
        /// Creates the three remediation configs and the blocking strategy. BlockingStrategy is not
        /// set here and keeps its enum default.
        /// </summary>
        public MoveDeleteRemediationConfigLegacy223()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy223();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy223();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy223();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy223();
        }

        [DataMember]
        public BlockedFileRemediationConfigLegacy223 BlockedFileRemediationConfig { get; set; }

        [DataMember]
        public SanitizedFileRemediationConfigLegacy223 SanitizedFileRemediationConfig { get; set; }

        [DataMember]
        public AllowedFileRemediationConfigLegacy223 AllowedFileRemediationConfig { get; set; }

        /// <summary>
        /// Init-only, so after construction this can be replaced only in an object initializer. The
        /// instance made by the constructor can still have its flags changed.
        /// </summary>
        [DataMember]
        public ConfigurableBlockingStrategyLegacy223 ConfigurableBlockingStrategy { get; init; }

        /// <summary>
        /// Not assigned by the constructor, so a new instance holds the default
        /// FileBlockingStrategy value.
        /// </summary>
        [DataMember]
        public FileBlockingStrategy BlockingStrategy { get; set; }
    }

    /// <summary>
    /// Left unsealed as the base for the blocked, allowed and sanitized remediation configs, which
    /// share IsEnabled and the move target.
    /// </summary>
    [DataContract]
    public class RemediationConfigLegacy223
    {
        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Not created by any constructor here, so it is null unless the caller or the payload
        /// supplies it.
        /// </summary>
        [DataMember]
        public MoveRemediationStorageConfigLegacy223 MoveRemediationStorageConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy223
    {
        [DataMember]
        public string StorageId { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string LocationId { get; set; }

        /// <summary>
        /// KeepFolderStructure is a plain flag; this model does not say how paths are built from
        /// it.
        /// </summary>
        [DataMember]
        public bool KeepFolderStructure { get; set; }
    }

    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy223 : RemediationConfigLegacy223
    {
        /// <summary>
        /// Only the blocked-file config has a handling type. The allowed and sanitized configs
        /// carry just the inherited members.
        /// </summary>
        [DataMember]
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
    }

    /// <summary>
    /// Empty subclass, so its serialized state is exactly the inherited IsEnabled flag and move
    /// target.
    /// </summary>
    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy223 : RemediationConfigLegacy223
    {

    }

    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy223 : RemediationConfigLegacy223
    {

    }

    /// <summary>
    /// Two independent flags that both default to false on a new instance.
    /// </summary>
    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy223
    {
        [DataMember]
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

        [DataMember]
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }
}
