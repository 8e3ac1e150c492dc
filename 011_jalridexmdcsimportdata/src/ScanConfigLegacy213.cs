/*
 * Data contracts for the 2.1.3 scan settings of a storage: new-file scanning, post actions, the
 * core id and scan schedules. Post actions hold file tagging, DeepCdrConfig and move/delete
 * remediation, which splits into blocked, sanitized and allowed file configs plus the blocking
 * strategies. Constructors give nested sections empty defaults, so they stay non-null unless the
 * input or caller replaces them; FileTaggingConfig starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// 2.1.3 scan settings: a storage still names its MetaDefender Core directly (pools came in
    /// 2.1.4), and file tagging has its own config.
    /// </summary>
    [DataContract]
    public sealed class ScanConfigLegacy213
    {
        /// <summary>
        /// ScanSchedules starts as an empty list, not null, so callers can add to it directly.
        /// </summary>
        public ScanConfigLegacy213()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy213();
            PostActionsScanConfig = new PostActionsScanConfigLegacy213();
            ScanSchedules = new List<ScanSchedule>();
        }

        [DataMember] public NewFilesScanConfigLegacy213 NewFilesScanConfig { get; set; }

        [DataMember] public PostActionsScanConfigLegacy213 PostActionsScanConfig { get; set; }

        [DataMember] public string MetaDefenderCoreId { get; set; }

        /// <summary>
        /// ScanSchedule has no Legacy213 counterpart; the model type is used as is.
        /// </summary>
        [DataMember] public IList<ScanSchedule> ScanSchedules { get; set; }
    }

    /// <summary>
    /// Same members as NewFilesScanConfigLegacy223.
    /// </summary>
    [DataContract]
    public sealed class NewFilesScanConfigLegacy213
    {
        [DataMember] public bool IsEnabled { get; set; }

        [DataMember] public DateTime StartDate { get; set; }
    }

    [DataContract]
    public sealed class PostActionsScanConfigLegacy213
    {
        public PostActionsScanConfigLegacy213()
        {
            DeepCdrConfig = new DeepCdrConfig();
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy213();
        }

        /// <summary>
        /// Set only for file (SMB) storages; null for the others.
        /// </summary>
        [DataMember] public FileTaggingConfigLegacy213 FileTaggingConfig { get; set; }

        [DataMember] public DeepCdrConfig DeepCdrConfig { get; set; }

        [DataMember] public MoveDeleteRemediationConfigLegacy213 MoveDeleteRemediationConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveDeleteRemediationConfigLegacy213
    {
        /// <summary>
        /// All four nested configs are created here; BlockingStrategy keeps the enum's default
        /// value.
        /// </summary>
        public MoveDeleteRemediationConfigLegacy213()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy213();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy213();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy213();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy213();
        }

        [DataMember] public BlockedFileRemediationConfigLegacy213 BlockedFileRemediationConfig { get; set; }

        [DataMember] public SanitizedFileRemediationConfigLegacy213 SanitizedFileRemediationConfig { get; set; }

        [DataMember] public AllowedFileRemediationConfigLegacy213 AllowedFileRemediationConfig { get; set; }

        /// <summary>
        /// Init-only, unlike its siblings: after creation it can be set only by an object
        /// initializer or a deserializer.
        /// </summary>
        [DataMember] public ConfigurableBlockingStrategyLegacy213 ConfigurableBlockingStrategy { get; init; }

        [DataMember] public FileBlockingStrategy BlockingStrategy { get; set; }
    }

    /// <summary>
    /// Shared by the three verdict configs: each has its own enable flag and move target.
    /// </summary>
    [DataContract]
    public class RemediationConfigLegacy213
    {
        [DataMember] public bool IsEnabled { get; set; }

        /// <summary>
        /// No constructor here creates it, so it is null unless the input or caller sets it.
        /// </summary>
        [DataMember] public MoveRemediationStorageConfigLegacy213 MoveRemediationStorageConfig { get; set; }
    }

    [DataContract]
    public sealed class MoveRemediationStorageConfigLegacy213
    {
        /// <summary>
        /// Three plain string ids locating the move target; none is checked here.
        /// </summary>
        [DataMember] public string StorageId { get; set; }

        [DataMember] public string UserId { get; set; }

        [DataMember] public string LocationId { get; set; }
    }

    [DataContract]
    public sealed class BlockedFileRemediationConfigLegacy213 : RemediationConfigLegacy213
    {
        /// <summary>
        /// Only blocked files carry a handling type; the allowed and sanitized configs add nothing
        /// to the base.
        /// </summary>
        [DataMember] public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
    }

    /// <summary>
    /// Differs from the sanitized config only by type.
    /// </summary>
    [DataContract]
    public sealed class AllowedFileRemediationConfigLegacy213 : RemediationConfigLegacy213
    {
    }

    [DataContract]
    public sealed class SanitizedFileRemediationConfigLegacy213 : RemediationConfigLegacy213
    {
    }

    /// <summary>
    /// Both flags default to false, so by default neither sensitive data nor vulnerabilities count
    /// as blocked.
    /// </summary>
    [DataContract]
    public sealed class ConfigurableBlockingStrategyLegacy213
    {
        [DataMember] public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

        [DataMember] public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }

    /// <summary>
    /// The tagging settings 2.1.3 brought for file storages, with the tag names and values of that
    /// release (FileTaggingConstantsLegacy213).
    /// </summary>
    [DataContract]
    public sealed class FileTaggingConfigLegacy213
    {
        [DataMember] public bool IsTaggingPostActionEnabled { get; set; }

        /// <summary>
        /// Empty, not null, on a new instance.
        /// </summary>
        [DataMember] public IList<FileTag> FileTags { get; set; } = new List<FileTag>();

        /// <summary>
        /// The default set holds three tags: the result tag with its seven values in the order
        /// listed, and the file id and timestamp tags with no values. IsTaggingPostActionEnabled is
        /// left false, so tagging is off until enabled.
        /// </summary>
        public static FileTaggingConfigLegacy213 CreateDefault() => new()
        {
            FileTags = new List<FileTag>
            {
                CreateTag(FileTagType.MetaDefenderResult, FileTaggingConstantsLegacy213.DefaultMetaDefenderResultKey,
                    FileTaggingConstantsLegacy213.DefaultNoThreatDetectedValue,
                    FileTaggingConstantsLegacy213.DefaultInfectedValue,
                    FileTaggingConstantsLegacy213.DefaultSuspiciousValue,
                    FileTaggingConstantsLegacy213.DefaultScanSkippedOrAllowlistedValue,
                    FileTaggingConstantsLegacy213.DefaultScanSkippedOrBlocklistedValue,
                    FileTaggingConstantsLegacy213.DefaultPotentiallyVulnerableFileValue,
                    FileTaggingConstantsLegacy213.DefaultSensitiveDataFoundValue),
                CreateTag(FileTagType.MetaDefenderFileId, FileTaggingConstantsLegacy213.DefaultMetaDefenderFileIdKey),
                CreateTag(FileTagType.MetaDefenderAnalysisTimestamp,
                    FileTaggingConstantsLegacy213.DefaultMetaDefenderAnalysisTimestampKey)
            }
        };

        /// <summary>
        /// Default and custom names get the same string, so a fresh tag shows no customization;
        /// values keep the order given, and with none passed CustomValues is an empty list.
        /// </summary>
        private static FileTag CreateTag(FileTagType type, string key, params string[] values) => new()
        {
            FileTagType = type,
            FileTagKey = new FileTagKey { DefaultName = key, CustomName = key },
            CustomValues = values.Select(v => new FileTagValue { DefaultName = v, CustomName = v }).ToList()
        };
    }
}
