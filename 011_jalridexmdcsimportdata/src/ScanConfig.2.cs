using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Storage scan config
    /// </summary>
    [DataContract]
    public sealed class ScanConfigLegacy222
    {
        /// <summary>
        /// These defaults apply only to instances created with new. DataContractSerializer skips
        /// constructors, so an imported config whose data lacks these members leaves them null.
        /// </summary>
        public ScanConfigLegacy222()
        {
            // Avoids null checks for configs built in code. It does not cover deserialized ones.
            NewFilesScanConfig = new NewFilesScanConfigLegacy222();
            PostActionsScanConfig = new PostActionsScanConfigLegacy222();
            // Starts empty, so zero schedules means no scheduled scans rather than a null list.
            ScanSchedules = new List<ScanSchedule>();
        }
        /// <summary>
        /// New Files Scan Config
        /// </summary>
        [DataMember]
        public NewFilesScanConfigLegacy222 NewFilesScanConfig { get; set; }

        /// <summary>
        /// Scan Schedule
        /// </summary>
        [DataMember]
        public IList<ScanSchedule> ScanSchedules { get; set; }

        /// <summary>
        /// Post Actions
        /// </summary>
        [DataMember]
        public PostActionsScanConfigLegacy222 PostActionsScanConfig { get; set; }

        /// <summary>
        /// Storage Scan Config Core Pool Id
        /// </summary>
        [DataMember]
        public string CorePoolId { get; set; }
    }
    
    /// <summary>
    /// New files scan config
    /// </summary>
    [DataContract]
    public sealed class NewFilesScanConfigLegacy222
    {
        /// <summary>
        /// Is Enabled
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Start date
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }
    }

    /// <summary>
    /// Remediation and post-scan actions for a storage scan.
    /// </summary>
    [DataContract]
    public sealed class PostActionsScanConfigLegacy222
    {
        /// <summary>
        /// As with ScanConfigLegacy222, this constructor does not run during deserialization.
        /// </summary>
        public PostActionsScanConfigLegacy222()
        {
            FileTaggingConfig = new FileTaggingConfig();
            DeepCdrConfig = new DeepCdrConfig();
            // This nested config has its own constructor defaults, which likewise apply only when
            // built in code.
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy222();
        }
        /// <summary>
        /// File Tagging Config
        /// </summary>
        [DataMember]
        public FileTaggingConfig FileTaggingConfig { get; set; }
        
        /// <summary>
        /// Deep CDR Config
        /// </summary>
        [DataMember]
        public DeepCdrConfig DeepCdrConfig { get; set; }
        
        /// <summary>
        /// Move Delete Remediation Config
        /// </summary>
        [DataMember]
        public MoveDeleteRemediationConfigLegacy222 MoveDeleteRemediationConfig { get; set; }
    }

    /// <summary>
    /// Per-verdict remediation settings for blocked, sanitized and allowed files, plus how files
    /// are classed as blocked.
    /// </summary>
    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy222
    {
        /// <summary>
        /// These defaults are skipped on deserialization. Check each member for null after import.
        /// </summary>
        public MoveDeleteRemediationConfigLegacy222()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy222();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy222();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy222();
            // The property has only an init accessor, but the serializer can still assign it.
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy222();
        }
        /// <summary>
        /// Blocked File Remediation Config
        /// </summary>
        [DataMember]
        public BlockedFileRemediationConfigLegacy222 BlockedFileRemediationConfig { get; set; }
        
        /// <summary>
        ///  Sanitized File Remediation Config
        /// </summary>
        [DataMember]
        public SanitizedFileRemediationConfigLegacy222 SanitizedFileRemediationConfig { get; set; }

        /// <summary>
        /// Allowed File Remediation Config
        /// </summary>
        [DataMember]
        public AllowedFileRemediationConfigLegacy222 AllowedFileRemediationConfig { get; set; }

        /// <summary>
        /// Blocking Strategy
        /// </summary>
        [DataMember]
        public ConfigurableBlockingStrategyLegacy222 ConfigurableBlockingStrategy { get; init; }
        
        /// <summary>
        /// Blocking Strategy
        /// </summary>
        [DataMember]
        public FileBlockingStrategy BlockingStrategy { get; set; }
    }

    /// <summary>
    /// Base for the per-verdict remediation settings. Each subclass is serialized with these two
    /// members.
    /// </summary>
    [DataContract]
    public class RemediationConfigLegacy222
    {
        /// <summary>
        /// flag to active remediation functionality
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Move Remediation Storage Config
        /// </summary>
        [DataMember]
        public MoveRemediationStorageConfigLegacy222 MoveRemediationStorageConfig { get; set; }
    }

    /// <summary>
    /// Target for moved files. It is read only when remediation moves rather than deletes.
    /// </summary>
    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy222
    {
        /// <summary>
        /// Storage Id
        /// </summary>
        [DataMember]
        public string StorageId { get; set; }
    
        /// <summary>
        /// User Id
        /// </summary>
        [DataMember]
        public string UserId { get; set; }
    
        /// <summary>
        /// Location Id
        /// </summary>
        [DataMember]
        public string LocationId { get; set; }
    
        /// <summary>
        /// Keep Folder Structure
        /// </summary>
        [DataMember]
        public bool KeepFolderStructure { get; set; }
    }

    /// <summary>
    /// Only blocked files carry a handling type. Allowed and sanitized files have just the base
    /// members.
    /// </summary>
    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy222 : RemediationConfigLegacy222
    {
        /// <summary>
        /// flag to actionable remediation functionality
        /// </summary>
        [DataMember]
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
    }

    /// <summary>
    /// Adds no members to the base.
    /// </summary>
    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy222 : RemediationConfigLegacy222
    {
        
    }

    /// <summary>
    /// Adds no members to the base.
    /// </summary>
    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy222 : RemediationConfigLegacy222
    {
        
    }

    /// <summary>
    /// Widens what counts as blocked. With both flags false, files are not classed as blocked for
    /// sensitive data or vulnerabilities.
    /// </summary>
    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy222
    {
        /// <summary>
        /// Treat as blocked files that are detected to contain sensitive data
        /// </summary>
        [DataMember]
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
        
        /// <summary>
        /// Treat as blocked files that are detected to contain vulnerabilities
        /// </summary>
        [DataMember]
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }
}
