/*
 * Describes, as nested data-contract classes, how a legacy storage is scanned. It covers whether
 * new files are scanned and from what date, the core pool, the scan schedules, and the post
 * actions: file tagging, Deep CDR and move/delete remediation. Each container class creates its
 * nested objects in its constructor, so a config built with new has a full tree.
 * ScanConfigLegacy214 creates the new-file config, the post-action config and an empty schedule
 * list. The post-action config creates the remediation config, and that creates one remediation
 * config per file verdict plus the blocking strategy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class ScanConfigLegacy214
{
    /// <summary>
    /// Starts with an empty schedule list rather than null, so callers can add schedules without a
    /// null check.
    /// </summary>
    public ScanConfigLegacy214()
    {
        NewFilesScanConfig = new NewFilesScanConfigLegacy214();
        PostActionsScanConfig = new PostActionsScanConfigLegacy214();
        ScanSchedules = new List<ScanSchedule>();
    }

    [DataMember]
    public NewFilesScanConfigLegacy214 NewFilesScanConfig { get; set; }

    [DataMember]
    public PostActionsScanConfigLegacy214 PostActionsScanConfig { get; set; }

    [DataMember]
    public string CorePoolId { get; set; }

    [DataMember]
    public IList<ScanSchedule> ScanSchedules { get; set; }
}

[DataContract]
public sealed class NewFilesScanConfigLegacy214
{
    [DataMember]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// No constructor sets this, so an unset value stays default(DateTime), which is
    /// DateTime.MinValue.
    /// </summary>
    [DataMember]
    public DateTime StartDate { get; set; }
}

[DataContract]
public sealed class PostActionsScanConfigLegacy214
{
    public PostActionsScanConfigLegacy214()
    {
        FileTaggingConfig = new FileTaggingConfig();
        DeepCdrConfig = new DeepCdrConfig();
        MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy214();
    }

    [DataMember]
    public FileTaggingConfig FileTaggingConfig { get; set; }

    [DataMember]
    public DeepCdrConfig DeepCdrConfig { get; set; }

    [DataMember]
    public MoveDeleteRemediationConfigLegacy214 MoveDeleteRemediationConfig { get; set; }
}

[DataContract]
public sealed class MoveDeleteRemediationConfigLegacy214
{
    public MoveDeleteRemediationConfigLegacy214()
    {
        AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy214();
        SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy214();
        BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy214();
        ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy214();
    }

    [DataMember]
    public BlockedFileRemediationConfigLegacy214 BlockedFileRemediationConfig { get; set; }

    [DataMember]
    public SanitizedFileRemediationConfigLegacy214 SanitizedFileRemediationConfig { get; set; }

    [DataMember]
    public AllowedFileRemediationConfigLegacy214 AllowedFileRemediationConfig { get; set; }

    /// <summary>
    /// Init-only: the instance made in the constructor can be replaced only in an object
    /// initializer.
    /// </summary>
    [DataMember]
    public ConfigurableBlockingStrategyLegacy214 ConfigurableBlockingStrategy { get; init; }

    /// <summary>
    /// Unlike the nested configs above, this is not set in the constructor and keeps its type's
    /// default value.
    /// </summary>
    [DataMember]
    public FileBlockingStrategy BlockingStrategy { get; set; }
}

/// <summary>
/// Base for the three verdict-specific remediation configs. MoveRemediationStorageConfig is not
/// created here and stays null until it is assigned.
/// </summary>
[DataContract]
public class RemediationConfigLegacy214
{
    [DataMember]
    public bool IsEnabled { get; set; }

    [DataMember]
    public MoveRemediationStorageConfigLegacy214 MoveRemediationStorageConfig { get; set; }
}

[DataContract]
public sealed class MoveRemediationStorageConfigLegacy214
{
    [DataMember]
    public string StorageId { get; set; }

    [DataMember]
    public string UserId { get; set; }

    [DataMember]
    public string LocationId { get; set; }
}

/// <summary>
/// Only the blocked-file config adds a handling type; the allowed and sanitized configs use just
/// the inherited members.
/// </summary>
[DataContract]
public sealed class BlockedFileRemediationConfigLegacy214 : RemediationConfigLegacy214
{
    [DataMember]
    public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
}

[DataContract]
public sealed class AllowedFileRemediationConfigLegacy214 : RemediationConfigLegacy214
{
}

[DataContract]
public sealed class SanitizedFileRemediationConfigLegacy214 : RemediationConfigLegacy214
{
}

public sealed class ConfigurableBlockingStrategyLegacy214
{
    [DataMember]
    public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

    [DataMember]
    public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
}
